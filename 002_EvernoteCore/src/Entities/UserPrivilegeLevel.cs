namespace Evernote.Core.Entities
{
  public enum UserPrivilegeLevel
  {
    /// <summary>Значение не определено</summary>
    Undefined = -1,

    //Внимание! Индексы используются в БД, не менять индексы если нет готовой процедуры конвертирования

    //Внутренние уровни
    None   = 0,
    /// <summary>
    /// The values are stored in the database with gaps between them, so renumbering needs a data
    /// conversion.
    /// </summary>
    Normal = 1, //Free account
    Free = Normal,
    Plus = 2,
    Premium = 3,
    VIP = 7, //Unlimited account
    Admin = 9,

    // The names the UI uses for the same levels.
    NORMAL = Normal,
    FREE = Normal,
    PLUS = Plus,
    PREMIUM = Premium,
    MANAGER = Admin,
  }
}
