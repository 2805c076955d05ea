using System.Collections.Generic;
using System.Collections.Specialized;
using Evernote.Core.Helpers;

namespace Evernote.Core.Entities
{
    /// <summary>
    /// The notebooks under one entry of the notebook tree. Add and Remove go through the static
    /// CreateNotebooks and DeleteNotebooks events (the notebook controller saves the change there),
    /// and the list changes only when the handler agrees; the Base methods change the list alone.
    /// </summary>
    public class NotebookListSource : ObservableListSource<Notebook>, IListHelper<Notebook>
    {
        public static event ResultListAction<Notebook> CreateNotebooks;

        public static event ResultDoubleListAction<Notebook> DeleteNotebooks;

        public Notebook Parent { get; internal set; }

        public new void Add(Notebook item)
        {
            if (item == null)
                return;
            // A placeholder without a uid or a name is only listed.
            if (item.Uid < 1 && string.IsNullOrEmpty(item.Name))
                BaseAdd(item);
            else
                AddRange(new List<Notebook> { item });
        }

        public new void AddRange(IEnumerable<Notebook> items)
        {
            if (items != null && (CreateNotebooks == null || CreateNotebooks(items, Parent)))
                BaseAddRange(items);
        }

        public new bool Remove(Notebook item)
        {
            return RemoveRange(new List<Notebook> { item });
        }

        /// <summary>
        /// Handlers get the notebooks asked for and those to delete (the same here, as a
        /// notebook's own list is not deleted with it) and can refuse the delete.
        /// </summary>
        public new bool RemoveRange(IEnumerable<Notebook> items)
        {
            if (items == null)
                return true;
            var list = new List<Notebook>(items);
            if (DeleteNotebooks != null && !DeleteNotebooks(list, list))
                return false;
            return BaseRemoveRange(list);
        }

        public void BaseAdd(Notebook item)
        {
            try
            {
                CheckReentrancy();
                base.Add(item);
            }
            finally
            {
                InvokeItemCollectionChanged(new List<Notebook> { item }, NotifyCollectionChangedAction.Add);
            }
        }

        public void BaseAddRange(IEnumerable<Notebook> items)
        {
            if (items == null)
                return;
            foreach (var item in items)
                BaseAdd(item);
        }

        public bool BaseRemoveRange(IEnumerable<Notebook> items)
        {
            var result = false;
            foreach (var item in items)
                result |= BaseRemove(item);
            return result;
        }

        public bool BaseRemove(Notebook item)
        {
            try
            {
                CheckReentrancy();
                return base.Remove(item);
            }
            finally
            {
                InvokeItemCollectionChanged(new List<Notebook> { item }, NotifyCollectionChangedAction.Remove);
            }
        }
    }
}
