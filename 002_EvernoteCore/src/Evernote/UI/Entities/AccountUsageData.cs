/*
 * Holds account usage figures and quota markers; the constructor sets every number to zero and the
 * account type to None.
 */
using Evernote.Core.Entities;
using Evernote.Common;

namespace Evernote.UI.Entities {
    public class AccountUsageData {
        public AccountUsageData() {
            AccountType = UserPrivilegeLevel.None;
            MbPerMonth = 0;
            MbPerDay = 0;
            DaysLeft = 0;
            MbUsed = 0;
            TypedNotesCount = 0;
            WebClipsCount = 0;
            CameraPhoneCount = 0;
            AudioCount = 0;
            HiresPhotosCount = 0;

        }
        public UserPrivilegeLevel AccountType { get; set; }
        public int MbPerMonth { get; set; }
        /// <summary>
        /// The quarter marks of the monthly quota use integer division, so each rounds down:
        /// MbPerMonth 10 gives 2, 5 and 7, and 60 gives 15, 30 and 45.
        /// </summary>
        public int Mb1Of4PerMonth {
            get { return MbPerMonth / 4; }
        }
        public int Mb2Of4PerMonth {
            get { return MbPerMonth * 2 / 4; }
        }
        public int Mb3Of4PerMonth {
            get { return MbPerMonth * 3 / 4; }
        }
        public double MbPerDay { get; set; }
        public int DaysLeft { get; set; }
        /// <summary>
        /// The constructor leaves this null until a caller sets it.
        /// </summary>
        public string UserIncomingEmailAddress { get; set; }
        public int MbUsed { get; set; }
        public int TypedNotesCount { get; set; }
        public int WebClipsCount { get; set; }
        public int CameraPhoneCount { get; set; }
        public int AudioCount { get; set; }
        public int HiresPhotosCount { get; set; }
    }
}
