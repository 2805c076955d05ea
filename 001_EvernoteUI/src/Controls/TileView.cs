/*
 * A ListView view that styles and templates each item container itself. PrepareItem gives a
 * container DefaultItemStyle when it has no style of its own. It then picks the container's
 * ContentTemplate from whichever of ItemTemplate and ItemTemplateSelector is set locally on the
 * view. ClearItem removes the style again. The view and its containers look up their default
 * styles through ComponentResourceKeys built from the runtime type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Core.Helpers;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    public class TileView : ViewBase
    {

        /// <summary>
        /// Registered as private while the ViewType wrapper is public; it defaults to Thumbnail.
        /// </summary>
        private static readonly DependencyProperty ViewTypeProperty =
    DependencyProperty.Register("ViewType", typeof(NotesViewType), typeof(TileView), new PropertyMetadata(NotesViewType.Thumbnail));

        public NotesViewType ViewType
        {
            get { return (NotesViewType)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(TileView));


        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }


        public static readonly DependencyProperty ItemTemplateSelectorProperty =
            DependencyProperty.Register("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(TileView), new FrameworkPropertyMetadata(OnItemTemplateSelectorChanged));

        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }
        /// <summary>
        /// Logs an error whenever the selector holds a local value after a change. The value itself
        /// is kept, and PrepareItem still uses it when no ItemTemplate is set locally.
        /// </summary>
        private static void OnItemTemplateSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            object o = d.ReadLocalValue(TileView.ItemTemplateSelectorProperty);
            if (o != null && DependencyProperty.UnsetValue != o)
            {
                Logger.Instance.Error("Cannot specify ItemTemplateSelector for a TileView. Using ItemTemplateSelector.");
            }
        }


        public static readonly DependencyProperty ItemsPanelProperty =
            DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(TileView));

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }


        public static readonly DependencyProperty ItemContainerStyleSelectorProperty =
            DependencyProperty.Register("ItemContainerStyleSelector", typeof(StyleSelector), typeof(TileView));

        public StyleSelector ItemContainerStyleSelector
        {
            get { return (StyleSelector)GetValue(ItemContainerStyleSelectorProperty); }
            set { SetValue(ItemContainerStyleSelectorProperty, value); }
        }


        public static readonly DependencyProperty DefaultItemStyleProperty =
            DependencyProperty.Register("DefaultItemStyle", typeof(Style), typeof(TileView));

        public Style DefaultItemStyle
        {
            get { return (Style)GetValue(DefaultItemStyleProperty); }
            set { SetValue(DefaultItemStyleProperty, value); }
        }


        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility),
                    typeof(TileView), new FrameworkPropertyMetadata(ScrollBarVisibility.Auto));

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        protected override object DefaultStyleKey
        {
            // Keyed on GetType(), so a subclass looks up a TileView resource under its own type
            // rather than this class's.
            get { return new ComponentResourceKey(GetType(), "TileView"); }
        }

        protected override object ItemContainerDefaultStyleKey
        {
            get { return new ComponentResourceKey(GetType(), "TileViewItem"); }
        }

        protected override void PrepareItem(ListViewItem item)
        {
            try
            {
                base.PrepareItem(item);
                // A style the container already has is kept; DefaultItemStyle is applied only when
                // there is none.
                if (item.Style == null)
                {
                    item.Style = this.DefaultItemStyle;
                }

                // ReadLocalValue counts only values set directly on the view, bindings included. A
                // value coming from a style or the default counts as unset.
                object o = this.ReadLocalValue(TileView.ItemTemplateSelectorProperty);
                object o2 = this.ReadLocalValue(TileView.ItemTemplateProperty);
                // If both are set, ItemTemplate wins. If only the selector is set, it picks a
                // template per item from the item's content. If neither or only ItemTemplate is
                // set, ItemTemplate is used, and it may be null.
                if (o != null &&
                    DependencyProperty.UnsetValue != o &&
                    o2 != null &&
                    DependencyProperty.UnsetValue != o2)
                {
                    item.ContentTemplate = this.ItemTemplate;

                }
                else if (o != null
                  && DependencyProperty.UnsetValue != o)
                {
                    item.ContentTemplate = this.ItemTemplateSelector.SelectTemplate(item.Content, item);
                }
                else
                {
                    item.ContentTemplate = this.ItemTemplate;
                }
            }
            catch (Exception ex)
            {
                // A failure while preparing one item is logged, and that container keeps whatever
                // was applied before the failure.
                Logger.Instance.Error(ex);
            }
        }

        protected override void ClearItem(ListViewItem item)
        {
            // With the style cleared, a container that is prepared again passes the Style == null
            // check and receives DefaultItemStyle once more.
            item.Style = null;
            base.ClearItem(item);
        }
    }
}
