/*
 * Not a binding converter: it exposes GetTags, which returns the tags held by
 * ApplicationController.Instance.Facade.TagManager.
 */
using Evernote.UI.Controllers;
using System.Collections.Generic;
using Evernote.Core.Entities;

namespace Evernote.UI.Utils
{
    public class GetTagsConverter
    {
        #region Methods

        public List<Tag> GetTags()
        {
            return ApplicationController.Instance.Facade.TagManager.GetTags();
        }

        #endregion
    }
}
