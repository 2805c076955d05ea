using System;
using Evernote.Core.NativeObjects;
using Evernote.Common.Constants;
using Evernote.Core.Entities;
using Evernote.Common.Logging;
using Evernote.Core.TaskProcessorCore;


namespace Evernote.Core.Managers
{
    /// <summary>
    /// This class is base class for other manager class.
    /// </summary>
    public class BaseManager
    {
        #region members

        private Facade _facade;

        public Facade Facade
        {
            get { return _facade; }
        }


        public ENBase CurrentENBase
        {
            get { return this.Facade.CurrentENBase; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the BaseManager class using the specified facade
        /// </summary>
        /// <param name="facade">member facade</param>
        public BaseManager(Facade facade)
        {
            // Every manager needs a facade, because CurrentENBase and the event wiring in
            // subclasses depend on it.
            if (facade == null)
            {
                throw new ArgumentNullException("facade");
            }
            _facade = facade;
        }
        #endregion
}
}
