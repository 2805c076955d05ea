/*
 * Flags enum where None is zero and each of five members owns one bit, 1 through 16.
 */
using System;

namespace Evernote.UI.Entities
{
    [Flags]
    internal enum ApplicationContextModidfications
    {
        None,
        UserName = 1 << 0,
        Password = 1 << 1,
        LastSyncTime = 1 << 2,
        AutoSync = 1 << 3,
        AutoSyncInterval = 1 << 4
    }
}
