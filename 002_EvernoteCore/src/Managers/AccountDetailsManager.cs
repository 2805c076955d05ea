/*
 * Tracks the signed-in user's privilege level, read from ENBase, and derives limits from it: the
 * maximum note size, whether a free account may store a given attachment, and account usage
 * figures. The level is recomputed when a database opens, when a sync finishes, while usage data
 * loads, and from InitUserPrivilege while it is still Undefined. Closing the database resets it to
 * Undefined. Each recompute also writes the free and premium size limits into ApplicationConstants
 * and the effective limit into Note, so those shared static values follow this manager. Usage
 * figures come from LoadAccountUsageData, which the nested AccountUsageDataTask runs as a database
 * task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;
using Evernote.UI.Entities;

namespace Evernote.Core.Managers
{
    /// <summary>
    /// This class represent UserPrivilegeLevel manager. It is used to get Premium/ Plus status for user
    /// </summary>
    public class AccountDetailsManager : BaseManager
    {
        #region Members

        /// <summary>
        /// Current user privilege level
        /// </summary>
        public UserPrivilegeLevel UserPrivilegeLevel { get; protected set; }

        /// <summary>
        /// Extensions a free account may attach, each lowercase and with its leading dot. The set's
        /// comparer is case-sensitive, so IsFreeAccountAttachment lowercases its input before the
        /// lookup.
        /// </summary>
        private static readonly HashSet<string> FreeAttachmentFileExt = new HashSet<string>(new[]{  
                                                                                                        ".jpe", ".jpeg", ".jpg", ".gif", ".bmp", ".tif", ".tiff", ".png", // images
                                                                                                        ".wav", ".mp3", ".amr", // audio
                                                                                                        ".pdf", ".top", ".itp", ".pen", ".dhw", ".txt", ".htm", ".html", ".ink", // //other supported type
                                                                                                });
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AccountDetailsManager class using the specified facade
        /// </summary>
        /// <param name="facade">facade member</param>
        public AccountDetailsManager(Facade facade)
            : base(facade)
        {
            // Undefined marks that no level has been read yet; InitUserPrivilege relies on this
            // value to decide whether to query ENBase.
            UserPrivilegeLevel = UserPrivilegeLevel.Undefined;

            // With no connection there is no database to read, so the level stays Undefined until
            // the open event or InitUserPrivilege fills it in.
            if (facade.Connected)
            {
                SetUserPrivilegeLevel();
            }

            // Close resets the level, while open and sync-finished recompute it, so the cached
            // level follows the currently open account.
            facade.OnAfterDatabaseClose += facade_OnAfterDatabaseClose;
            facade.OnAfterDatabaseOpen += facade_OnAfterDatabaseOpen;
            facade.SyncManager.SyncFinished += SyncManager_SyncFinished;
        }

        #endregion

        #region methods

        /// <summary>
        /// Set user privilege level 
        /// </summary>
        private void SetUserPrivilegeLevel()
        {
            // save limit for note size
            ApplicationConstants.SetMaxFreeNoteSize((int)this.Facade.CurrentENBase.GetMaxNoteSizeFree());

            // Both limits are cast to int before being stored in ApplicationConstants, which
            // GetMaxNoteSize then reads back.
            ApplicationConstants.SetMaxPremiumNoteSize((int)this.Facade.CurrentENBase.GetMaxNoteSizePremium());
            
            // The limits are stored before the level is read, so GetMaxNoteSize on the next line
            // sees the fresh values.
            UserPrivilegeLevel = this.Facade.CurrentENBase.GetUserPrivilegeLevel();

            // Pushes the limit for the new level into Note's shared maximum, so every note check
            // uses the current account's cap.
            Note.SetMaxNoteSize(GetMaxNoteSize(UserPrivilegeLevel));
        }

        public int CurrentMaxNoteSize
        {
            get { return GetMaxNoteSize(UserPrivilegeLevel); }
        }

        public int GetMaxNoteSize(UserPrivilegeLevel level)
        {
            // Any level ordered above Free counts as premium; Free and every level below it, such
            // as the reset value Undefined, get the free limit.
            bool premium = level > UserPrivilegeLevel.Free;

            return premium ? ApplicationConstants.MaxPremiumNoteSize : ApplicationConstants.MaxNoteSize;
        }

        public static int NoteSizeInMB(int noteSize)
        {
            // Integer division truncates toward zero: 26214400 bytes gives 25, and one byte less
            // than that gives 24.
            return noteSize / 1024 / 1024;
        }

        public bool IsFreeUser
        {
            // This is the exact complement of the premium test in GetMaxNoteSize, so a level that
            // is not yet known is treated as free.
            get { return UserPrivilegeLevel <= UserPrivilegeLevel.Free; }
        }

        #region Upgrade account
        /// <summary>
        /// Opens the account upgrade page for the user with the specified authentication token
        /// </summary>
        /// <param name="authToken">authentication token</param>
        public static void ProcessUpgradeAccount(string authToken)
        {
            try
            {
                // The token goes into the link context so the link ApplicationConstants builds can
                // carry it.
                LinkBuilderContext context = new LinkBuilderContext();
                context.AuthToken = authToken;

                // load the page
                System.Diagnostics.Process.Start(ApplicationConstants.GetUpgradeAccountLink(context));
            }
            catch (Exception e)
            {
                // Any failure, whether building the link or starting the process, is logged and
                // swallowed, so the caller never sees an exception.
                Logger.Instance.Error(e);
            }
        }
        #endregion

        /// <summary>
        /// Errors are logged here instead of being thrown back into the code that raises the event.
        /// </summary>
        private void facade_OnAfterDatabaseOpen()
        {
            try
            {
                SetUserPrivilegeLevel();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Recomputes after every sync whatever the hints say; a failure is logged and the previous
        /// level is kept.
        /// </summary>
        void SyncManager_SyncFinished(IntPtr sync, SyncHints flags)
        {
            try
            {
                SetUserPrivilegeLevel();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void facade_OnAfterDatabaseClose()
        {
            // Clearing to Undefined lets InitUserPrivilege reload the level for the next database.
            UserPrivilegeLevel = UserPrivilegeLevel.Undefined;
        }

        internal void InitUserPrivilege()
        {
            try
            {
                // Only queries ENBase when no level is cached, so repeated calls are cheap once a
                // level is known.
                if (UserPrivilegeLevel == UserPrivilegeLevel.Undefined)
                {
                    SetUserPrivilegeLevel();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Runs LoadAccountUsageData on the database task processor; the task's Result is the
        /// AccountUsageData, or null if loading failed.
        /// </summary>
        public class AccountUsageDataTask : TaskProcessorCore.Database.DatabaseTask
        {
            public AccountDetailsManager Manager { get; protected set; }

            public AccountUsageDataTask(AccountDetailsManager manager)
            {
                this.Manager = manager;
            }

            protected override object ExecuteInternal()
            {
                return Manager.LoadAccountUsageData();
            }
        }

        public bool AllowStoreResources(string[] urls)
        {
            // Premium accounts may store anything, and a null or empty list is allowed as well;
            // otherwise the first disallowed url makes the whole batch false.
            if (UserPrivilegeLevel > UserPrivilegeLevel.Free)
            {
                return true;
            }

            if (urls == null || urls.Length == 0)
            {
                return true;
            }

            foreach (var url in urls)
            {
                if (!AllowStoreResource(url))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if we can store resource by name, if we are not premium
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool AllowStoreResource(string url)
        {
            if (UserPrivilegeLevel > UserPrivilegeLevel.Free)
            {
                return true;
            }

            // Path.GetExtension keeps the dot, for example ".JPG" from "photo.JPG", which
            // IsFreeAccountAttachment lowercases to ".jpg" and finds in the set.
            return IsFreeAccountAttachment(Path.GetExtension(url));
        }

        /// <summary>
        /// Checks if we can store resource by extention, if we are not premium
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public bool AllowStoreResource(Resource resource)
        {
            if (UserPrivilegeLevel > UserPrivilegeLevel.Free)
            {
                return true;
            }
            
            string source = resource.SourceUrl;

            // Falls back to the resource's file name when the source URL is empty or has no
            // extension.
            if (string.IsNullOrEmpty(source) || String.IsNullOrEmpty(Path.GetExtension(source)))
            {
                source = resource.FileName;
            }

            string mime = resource.MimeType;

            if (!String.IsNullOrEmpty(mime))
            {
                // Turns a MIME type into a fake file name so Path.GetExtension can be reused:
                // "image/png" becomes "1.png", giving ".png". When the slash is the last
                // character, the slash itself is kept after "1.".
                int index = mime.LastIndexOf('/');
                if (index != -1)
                {
                    mime = "1." + (index == (mime.Length - 1) ? mime.Substring(index) : mime.Substring(index + 1));
                }
            }
            
            // The resource is allowed if either the file extension or the MIME-derived extension
            // is in the free set. A null MIME type gives a null extension, so only the name is
            // checked.
            return IsFreeAccountAttachment(Path.GetExtension(source)) || IsFreeAccountAttachment(Path.GetExtension( mime ));
        }

        public static bool IsFreeAccountAttachment(string ext)
        {
            // A null extension, which Path.GetExtension returns for a null path, is never a free
            // attachment.
            if (ext == null)
            {
                return false;
            }

            ext = ext.ToLower();

            return FreeAttachmentFileExt.Contains(ext);
        }

        private int GetRemainingDays()
        {            
            try
            {
                DateTime dt = this.CurrentENBase.GetAcctUploadLimitEnd();      
                // TimeSpan.Days truncates toward zero, so 1.9 days left reports 1. The value is
                // negative once the limit end has passed.
                return dt.Subtract(DateTime.Now).Days;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                // Any failure reading the limit end reports zero days rather than propagating.
                return 0;
            }
        }

        private string GetUserEmailAddress
        {
            get
            {
                try
                {
                    return this.CurrentENBase.GetUserEmailAddress;
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(e);
                    // Any failure from ENBase is logged and reported as an empty string.
                    return string.Empty;
                }
            }
        }

        public string GetUserIncomingEmailAddress
        {
            get
            {
                try
                {
                    return this.CurrentENBase.GetUserIcomingEmailAddress;
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(e);
                    return string.Empty;
                }
            }
        }

        private long GetAcctUploadLimit()
        {
            return this.CurrentENBase.GetAcctUploadLimit();
        }

        private AccountUsageData LoadAccountUsageData()
        {
            try
            {
                // quota is the account's upload limit, and uploadQuota is the amount already
                // synced plus the quota-hit delta from QuotaManager.
                long quota = GetAcctUploadLimit();
                long syncQuota = this.Facade.QuotaManager.GetSyncUploaded();
                long uploadQuota = syncQuota + this.Facade.QuotaManager.GetQuotaHitDelta();

                // MbUsed is filled from the upload limit converted to MB and truncated to int, not
                // from the uploaded amount.
                AccountUsageData data = new AccountUsageData()
                    {
                        DaysLeft = GetRemainingDays(),
                        UserIncomingEmailAddress = GetUserIncomingEmailAddress,
                        MbUsed = (int)ConvertToMB(quota),
                    };


                // MbPerMonth copies that same truncated limit value.
                data.MbPerMonth = data.MbUsed;

                // MbPerDay holds the uploaded amount, synced plus delta, in MB.
                data.MbPerDay = ConvertToMB(uploadQuota);


                // Refreshes the cached level so the account type reported matches ENBase at load
                // time.
                SetUserPrivilegeLevel();

                // The level is read through the facade's AccountDetailsManager rather than
                // directly from this instance.
                data.AccountType = this.Facade.AccountDetailsManager.UserPrivilegeLevel;

                long remainingQuota = quota - uploadQuota;

                // When nothing remains, or the upload is already over the limit, the per-kind
                // counts keep their defaults.
                if (remainingQuota > 0)
                {
                    // Each count is remaining bytes divided by a typical item size, then rounded
                    // down to two significant digits. For example, 10 MB remaining is 10485760 /
                    // 2048 = 5120 typed notes, reported as 5100.
                    data.TypedNotesCount = LeaveTwoSignificantDigit((int)(remainingQuota / (2 /*k*/ * 1024 /* in bytes */)));
                    data.WebClipsCount = LeaveTwoSignificantDigit((int)(remainingQuota / (150 /*k*/ * 1024 /* in bytes */)));
                    data.CameraPhoneCount = LeaveTwoSignificantDigit((int)(remainingQuota / (100 /*k*/ * 1024 /*in bytes*/)));
                    data.AudioCount = LeaveTwoSignificantDigit((int)(remainingQuota / (1 /*MB*/ * 1024 * 1024)));
                    // 3.6 MB is cast to long before dividing, giving a divisor of 3774873 bytes.
                    data.HiresPhotosCount = LeaveTwoSignificantDigit((int)(remainingQuota / (long)(3.6 /*MB*/ * 1024 * 1024 /*in bytes*/)));
                }

                return data;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                // Any failure is logged and gives null, so the task's Result is null as well.
                return null;
            }
        }

        private static double ConvertToMB(long value)
        {
            double v = (double)value;

            // Divides in double, so 1572864 bytes gives exactly 1.5.
            return v / (1024d * 1024);
        }

        /// <summary>
        /// Returns the number of decimal digits in n. Any n below 10, including zero and negatives,
        /// gives 1, and values of one billion or more give 10.
        /// </summary>
        static int GetSignificantDigits(int n)
        {
            if (n < 10)
            {
                return 1;
            }
            else if (n < 100)
            {
                return 2;
            }
            else if (n < 1000)
            {
                return 3;
            }
            else if (n < 10000)
            {
                return 4;
            }
            else if (n < 100000)
            {
                return 5;
            }
            else if (n < 1000000)
            {
                return 6;
            }
            else if (n < 10000000)
            {
                return 7;
            }
            else if (n < 100000000)
            {
                return 8;
            }
            else if (n < 1000000000)
            {
                return 9;
            }
            else
            {
                return 10;
            }
        }

        private static int LeaveTwoSignificantDigit(int n)
        {
            int significantDigits = GetSignificantDigits(n);

            if (significantDigits > 2)
            {
                // Zeroes every digit after the first two. For 12345 there are 5 digits, so
                // powValue is 1000 and 12345 - 345 = 12000.
                var powValue = (int)Math.Pow(10, significantDigits - 2);

                n = n - n % powValue;

                return n;
            }
            else
            {
                // Numbers of one or two digits are already within two significant digits and come
                // back unchanged.
                return n;
            }
        }
        #endregion
    }
}
