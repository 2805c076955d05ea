/*
 * Proxy credential callback filling login and password by reference, given request and response.
 */
using System;
using System.Net;

namespace Evernote.UI.Utils
{
    public delegate bool GetProxyCredentials(Uri proxy, string message, ref string login, ref string password, WebRequest request, WebResponse response);
}
