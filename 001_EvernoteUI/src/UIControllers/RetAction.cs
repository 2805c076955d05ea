/*
 * Value-returning delegates taking zero to four arguments, with the result type first, unlike
 * Func, which puts it last; RetAction<int, string> takes a string and returns an int.
 */
namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Generic type for Actions.
    /// </summary>
    public delegate T RetAction<T>();

    // --     all variations       --
    public delegate T RetAction<T, T1>(T1 t1);

    public delegate T RetAction<T, T1, T2>(T1 t1, T2 t2);

    public delegate T RetAction<T, T1, T2, T3>(T1 t1, T2 t2, T3 t3);

    public delegate T RetAction<T, T1, T2, T3, T4>(T1 t1, T2 t2, T3 t3, T4 t4);
}
