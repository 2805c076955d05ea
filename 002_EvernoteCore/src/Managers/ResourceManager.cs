/*
 * Creates, reads, updates and deletes note resources through the current ENBase. Reads are driven
 * by ResourceLoad bit flags, and writes by the ResourceChanges bits on the Resource. Both paths
 * clear ResourceChanges when they finish, leaving nothing pending on the object. CreateResource
 * derives the display name, MIME type, file extension and attachment flag, adds the resource, then
 * hands the remaining properties to UpdateResource in the same transaction. LoadResourceInDBThread
 * and LoadResourceTask route loading onto a Database task processor thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.Common.Logging;

namespace Evernote.Core.Managers
{
    /// <summary>
    /// Holds no state of its own beyond the facade; every call goes to CurrentENBase as it is at
    /// the time of the call.
    /// </summary>
    public class ResourceManager : BaseManager
    {
        public ResourceManager(Facade facade)
            : base(facade)
        {
        }

        /// Create a new resource.
        public Resource CreateResource(Transaction autoTran, int noteId, Resource newResource)
        {
            // Looked up once and reused for every native call in this method.
            ENBase enbase = CurrentENBase;

            // re-cache the display name because ENBase::addNoteResource does not.
            String hash = enbase.CreateMD5(newResource.Content);

            // The MD5 of the content becomes the display name, so two resources with identical
            // bytes get the same display name.
            newResource.DisplayName = hash;

            String mime;

            // MIME detection from the content and source URL comes first. The file extension is
            // consulted only when that leaves mime null. With no file name either, MimeType ends
            // up null.
            enbase.CreateMime(newResource.Content, newResource.SourceUrl, out mime);

            if (mime == null && newResource.FileName != null)
            {
                mime = Resource.GetMimeType(System.IO.Path.GetExtension(newResource.FileName));
            }

            // Fixing only the uploading issue is too much.
            // However, the extension name is wong at the first place and the file will fail to open.

            string[] res;
            // A file name without an extension gets the MIME subtype appended, so FileName 'scan'
            // with mime 'image/png' becomes 'scan.png'. A mime that does not split into exactly
            // two parts leaves the name as it is.
            if (newResource.FileName != null && System.IO.Path.GetExtension(newResource.FileName).Equals("") && mime != null)
            {
                res = mime.Split('/');
                if (res != null && res.Length == 2)
                {
                    newResource.FileName += "." + res[1];
                }
            }

            // Assigned before the image and PDF checks that decide IsAttachment; those checks
            // receive the whole resource.
            newResource.MimeType = mime;

            // Resource is an attachment when it is not an image or a PDF.
            newResource.IsAttachment = !Resource.IsImage(newResource) && !Resource.IsPdf(newResource);

            // Only the display name, content and source URL go in with the add call. The returned
            // uid is needed before any per-property setter can target this resource.
            int uid = enbase.AddNoteResource(
                autoTran,
                noteId,
                newResource.DisplayName,
                newResource.Content,
                newResource.SourceUrl);

            newResource.Uid = uid;

            // properties of a resource that must be set after
            // creation require the additional function calls.
            UpdateResource(autoTran, newResource);

            // UpdateResource logs and swallows its own exceptions, so this reset clears pending
            // changes even if some writes failed.
            newResource.ResourceChanges = ResourceChanges.None;

            return newResource;
        }

        /// Loads data values from a given ENBase data context.
        public Resource LoadResource(Resource resource, Entities.ResourceLoad loadFlag)
        {
            // Return if resourceDeleted
            if (resource.IsDeleted)
            {
                // Deleted resources are returned unchanged, without touching ENBase or clearing
                // ResourceChanges.
                return resource;
            }

            ENBase enbase = CurrentENBase;
            int uid = resource.Uid;

            // if no flags specified then exit with an empty resource.
            if (loadFlag == ResourceLoad.None)
            {
                return resource;
            }

            // load camera make
            if (CanLoadItem(loadFlag, ResourceLoad.CameraMake))
            {
                // Each loader below is independent; a property whose flag is not set keeps the
                // value it already had on the passed object.
                resource.CameraMake = enbase.GetResourceCameraMake(uid);
            }

            // load camera model
            if (CanLoadItem(loadFlag, ResourceLoad.CameraModel))
            {
                resource.CameraModel = enbase.GetResourceCameraModel(uid);
            }

            // load content data
            if (CanLoadItem(loadFlag, ResourceLoad.Content))
            {
                resource.Content = GetResourceData(uid, false);
            }

            // load alt or watermarked data
            if (CanLoadItem(loadFlag, ResourceLoad.AltContent))
            {
                // Runs after the Content loader, so when both Content and AltContent are
                // requested, the alternative data replaces the content just loaded.
                resource.Content = GetResourceData(uid, true);
            }

            // load digest value
            if (CanLoadItem(loadFlag, ResourceLoad.DisplayName))
            {
                resource.DisplayName = enbase.GetDisplayName(uid);
            }

            // load the resource duration (i.e. AF Video)
            if (CanLoadItem(loadFlag, ResourceLoad.Duration))
            {
                resource.Duration = enbase.GetResourceDuration(uid);
            }

            // load the filename
            if (CanLoadItem(loadFlag, ResourceLoad.FileName))
            {
                resource.FileName = enbase.GetResourceFileName(uid);
            }

            // load the height
            if (CanLoadItem(loadFlag, ResourceLoad.Height))
            {
                resource.Height = enbase.GetResourceHeight(uid);
            }

            // load the mime
            if (CanLoadItem(loadFlag, ResourceLoad.Mime))
            {
                resource.MimeType = enbase.GetResourceMime(uid);
            }

            // load the recognition
            if (CanLoadItem(loadFlag, ResourceLoad.Recognition))
            {
                resource.Recognition = enbase.GetResourceRecognition(uid);
            }

            // load the reco type
            if (CanLoadItem(loadFlag, ResourceLoad.RecoType))
            {
                resource.RecoType = enbase.GetResourceRecoType(uid);
            }

            // load the source url
            if (CanLoadItem(loadFlag, ResourceLoad.SourceUrl))
            {
                resource.SourceUrl = enbase.GetResourceSourceURL(uid);
            }

            // load the timestamp
            if (CanLoadItem(loadFlag, ResourceLoad.Timestamp))
            {
                resource.Timestamp = enbase.GetResourceTimestamp(uid);
            }

            // load the width
            if (CanLoadItem(loadFlag, ResourceLoad.Width))
            {
                resource.Width = enbase.GetResourceWidth(uid);
            }

            // load the attachment
            if (CanLoadItem(loadFlag, ResourceLoad.IsAttachment))
            {
                resource.IsAttachment = enbase.GetResourceAttachment(uid);
            }

            // load the datasize
            if (CanLoadItem(loadFlag, ResourceLoad.DataSize))
            {
                resource.DataSize = enbase.GetItemDataSize(uid);
            }
            // Clears the change bits, so values just read are not treated as pending writes by
            // UpdateResource.
            resource.ResourceChanges = ResourceChanges.None;
            return resource;
        }
        /// <summary>
        /// Fills the passed resource in place on a Database processor thread, whichever thread
        /// calls it.
        /// </summary>
        public void LoadResourceInDBThread(Resource resource, ResourceLoad loadFlag)
        {
            // Detects whether the caller is already on one of the Database processors' threads by
            // comparing Thread objects. A null processor list counts as not being on one.
            bool isDBThread = false;
            var taskProcessorsAry = TaskProcessorController.Instance.GetProcessors("Database");
            if (taskProcessorsAry != null)
            {
                foreach (var processor in taskProcessorsAry)
                {
                    if (processor.Thread == System.Threading.Thread.CurrentThread)
                    {
                        isDBThread = true;
                        break;
                    }
                }
            }
            //We need to run LoadResource with DBThread.
            if (isDBThread)
            {
                // On a database thread the load runs inline, rather than queuing a task and
                // blocking the very thread that would have to run it.
                LoadResource(resource, loadFlag);
            }
            else
            {
                // Elsewhere the load is queued at Highest priority and the caller blocks until it
                // finishes. The passed Resource is filled in place, so no result is read back.
                var task = new LoadResourceTask(resource, loadFlag);
                task.Priority = TaskPrioirty.Highest;
                TaskProcessorController.Instance.PushTask(task);
                task.WaitOne();
            }
        }

        /// Loads data values from a ENResource with a given ENBase context.
        public Resource LoadResource(int uid, Entities.ResourceLoad loadFlag)
        {
            // A uid of zero yields null instead of a Resource.
            if (uid != 0)
            {
                Resource resource = new Resource(uid);
                return LoadResource(resource, loadFlag);
            }
            else
            {
                return null;
            }
        }

        private bool CanLoadItem(ResourceLoad inputFlag, ResourceLoad compareFlag)
        {
            // True only when every bit of compareFlag is present in inputFlag, so a combined
            // compare flag needs all of its bits.
            return (inputFlag & compareFlag) == compareFlag;
        }

        private bool CanChangeItem(Resource resource, ResourceChanges compareChange)
        {
            // Applies the same all-bits test as CanLoadItem to the resource's pending
            // ResourceChanges.
            return (resource.ResourceChanges & compareChange) == compareChange;
        }

        public List<Resource> LoadResources(int[] uids, Entities.ResourceLoad load)
        {
            List<Resource> resources = new List<Resource>();

            // A null uids array gives an empty list. A zero uid adds a null entry, which keeps
            // positions aligned with uids.
            if (uids != null)
            {
                foreach (int uid in uids)
                {
                    resources.Add(LoadResource(uid, load));
                }
            }

            return resources;
        }

        public int[] GetNoteResourceItems(int uid)
        {
            int[] rids;
            CurrentENBase.GetNoteResourceItems(uid, out rids);
            return rids;
        }

        /// Returns the raw data of the resource.
        public byte[] GetResourceData(int uid)
        {
            // Reads the primary content; pass true to the overload below for the alternative data.
            return GetResourceData(uid, false);
        }

        public bool HasAlternativeResources(int uid)
        {
            return CurrentENBase.HasAlternativeResource(uid);
        }

        /// Returns the raw data of the resource.  Set alternative to the alternative
        /// resource or true.
        public byte[] GetResourceData(int uid, bool alternative)
        {
            try
            {
                byte[] rdata;
                CurrentENBase.GetNoteResource(uid, alternative, out rdata);
                return rdata;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);

                // this exception is thrown when attempting to load
                // a resource that only has an attribute and no actual
                // content data.
                return null;
            }
        }

        /// Returns the created time of the resource.
        public DateTime GetResourceCreatedTime(int uid)
        {
            return CurrentENBase.GetResourceCreatedDate(uid);
        }

        /// Returns the updated time of the resource.
        public DateTime GetResourceUpdatedTime(int uid)
        {
            return CurrentENBase.GetResourceUpdatedDate(uid);
        }

        /// Returns all resources for the ENBase context
        public int[] GetResources()
        {
            int[] rids;
            CurrentENBase.GetResources(out rids);
            return rids;
        }

        public bool SetResourceMime(Transaction tran, int uid, string mimeType)
        {
            return CurrentENBase.SetResourceMime(tran, uid, mimeType);
        }

        /// Deletes a resource from a given ENBase context.
        public bool DeleteResource(Transaction tran, int uid)
        {
            // Logs the uid before the delete, so the attempt is recorded even if the call throws.
            Logger.Instance.Info(String.Format("EnBase.DeleteResource {0}", uid));
            return CurrentENBase.DeleteResource(tran, uid);
        }

        /// Deletes multiple resources from a given ENBase context.
        public int DeleteResources(Transaction tran, int[] uids)
        {
            // Logging is skipped for null or empty arrays, but the delete call still runs. For
            // uids {3, 7} the builder holds '3,7,' and ToString(0, Length - 1) logs '3,7'.
            if (uids != null && uids.Length > 0)
            {
                var sb = new StringBuilder();
                foreach (var item in uids)
                {
                    sb.AppendFormat("{0},", item);
                }

                Logger.Instance.Info(String.Format("EnBase.DeleteResources '{0}'", sb.ToString(0, sb.Length - 1)));
            }

            return CurrentENBase.DeleteResources(tran, uids);
        }

        public byte[] GetNoteResourceByHash(int uid, string hash)
        {
            byte[] resourceData;
            CurrentENBase.GetNoteResourceByHash(uid, hash, out resourceData);
            return resourceData;
        }

        /// Returns current resource mime
        public string GetResourceMime(int uid)
        {
            return CurrentENBase.GetResourceMime(uid);
        }

        public void UpdateResource(Resource resource)
        {
            // Passing no transaction makes the overload below create and commit its own.
            UpdateResource(null, resource);
        }

        public void UpdateResource(Transaction transaction, Resource resource)
        {
            // A supplied transaction is left for the caller to commit; only one created here is
            // committed here.
            bool autoCommit = transaction == null;
            if (resource.ResourceChanges == ResourceChanges.None)
            {
                // With nothing pending, no transaction is created and nothing is written.
                return;
            }

            try
            {
                if (autoCommit)
                {
                    // Comes from TransactionManager, and all the setters below use it.
                    transaction = Facade.TransactionManager.CreateTransaction();
                }

                // update camera make
                if (CanChangeItem(resource, ResourceChanges.CameraMake))
                {
                    // Each setter runs only if its bit is set in ResourceChanges; properties
                    // without a flag are not written.
                    CurrentENBase.SetResourceCameraMake(transaction, resource.Uid, resource.CameraMake);
                }

                // update camera model
                if (CanChangeItem(resource, ResourceChanges.CameraModel))
                {
                    CurrentENBase.SetResourceCameraModel(transaction, resource.Uid, resource.CameraModel);
                }

                // update duration
                if (CanChangeItem(resource, ResourceChanges.Duration))
                {
                    CurrentENBase.SetResourceDuration(transaction, resource.Uid, resource.Duration);
                }

                // update filename
                if (CanChangeItem(resource, ResourceChanges.FileName))
                {
                    CurrentENBase.SetResourceFileName(transaction, resource.Uid, resource.FileName);
                }

                // update height
                if (CanChangeItem(resource, ResourceChanges.Height))
                {
                    CurrentENBase.SetResourceHeight(transaction, resource.Uid, resource.Height);
                }

                // update mime
                if (CanChangeItem(resource, ResourceChanges.Mime))
                {
                    CurrentENBase.SetResourceMime(transaction, resource.Uid, resource.MimeType);
                }

                // update recognition
                if (CanChangeItem(resource, ResourceChanges.Recognition))
                {
                    CurrentENBase.SetResourceRecognition(transaction, resource.Uid, resource.Recognition);
                }

                // update recognition type
                if (CanChangeItem(resource, ResourceChanges.RecoType))
                {
                    CurrentENBase.SetResourceRecoType(transaction, resource.Uid, resource.RecoType);
                }

                // update source URL
                if (CanChangeItem(resource, ResourceChanges.SourceUrl))
                {
                    CurrentENBase.SetResourceSourceURL(transaction, resource.Uid, resource.SourceUrl);
                }

                // update timestamp
                if (CanChangeItem(resource, ResourceChanges.Timestamp))
                {
                    CurrentENBase.SetResourceTimestamp(transaction, resource.Uid, resource.Timestamp);
                }

                // update width
                if (CanChangeItem(resource, ResourceChanges.Width))
                {
                    CurrentENBase.SetResourceWidth(transaction, resource.Uid, resource.Width);
                }

                // update attachment flag
                if (CanChangeItem(resource, ResourceChanges.IsAttachment))
                {
                    CurrentENBase.SetResourceAttachment(transaction, resource.Uid, resource.IsAttachment);
                }

                if (autoCommit)
                {
                    transaction.Commit();
                }

                // Reached only when every write succeeded. After an exception the change bits stay
                // set, and an auto-created transaction is not committed.
                resource.ResourceChanges = Entities.ResourceChanges.None;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers get no failure signal.
                Logger.Instance.Error(ex);
            }
        }
    }

    /// <summary>
    /// Carries a Resource and its load flags onto a database processor. LoadResourceInDBThread
    /// queues it and waits, and the result is the same Resource object, filled in.
    /// </summary>
    public class LoadResourceTask : DatabaseTask
    {
        private readonly Resource _resource;
        private readonly ResourceLoad _loadFlag;
        public LoadResourceTask(Resource resource, ResourceLoad loadFlag)
        {
            _resource = resource;
            _loadFlag = loadFlag;
        }

		protected override object ExecuteInternal()
        {
            // Returns the same Resource instance it was given, now loaded.
            return Facade.ResourceManager.LoadResource(_resource, _loadFlag);
        }
    }
}
