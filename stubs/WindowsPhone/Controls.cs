// Stand-in for System.Windows.Controls and System.Windows.Controls.Primitives of the phone SDK.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Carries no AddedItems or RemovedItems here, unlike Silverlight's, so a handler learns the
    /// new selection only from the list box itself.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// Children of a panel: an element added to a loaded tree gets Loaded, a removed one Unloaded.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement mOwner;

        internal UIElementCollection(FrameworkElement owner)
        {
            mOwner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            if (Contains(item))
            {
                throw new InvalidOperationException("Element is already the child of this panel.");
            }
            base.InsertItem(index, item);
            mOwner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            mOwner.Release(item);
        }

        protected override void ClearItems()
        {
            List<UIElement> items = new List<UIElement>(this);
            base.ClearItems();
            items.ForEach(mOwner.Release);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Children; }
        }

        internal override void AddChild(object child)
        {
            Children.Add((UIElement)child);
        }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
    }

    public class RowDefinition
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        private object mContent;

        public object Content
        {
            get { return mContent; }
            set
            {
                Replace(mContent as UIElement, value as UIElement);
                mContent = value;
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return mContent is UIElement ? new[] { (UIElement)mContent } : new UIElement[0]; }
        }

        internal override void AddChild(object child)
        {
            Content = child;
        }

        /// <summary>
        /// The frame's way: the content is set, and the frame raises Loaded and Unloaded itself.
        /// </summary>
        internal void SetContentQuietly(FrameworkElement content)
        {
            mContent = content;
            content.ParentElement = this;
        }
    }

    public class UserControl : Control
    {
        private UIElement mContent;

        public UIElement Content
        {
            get { return mContent; }
            set
            {
                Replace(mContent, value);
                mContent = value;
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return mContent != null ? new[] { mContent } : new UIElement[0]; }
        }

        internal override void AddChild(object child)
        {
            Content = (UIElement)child;
        }
    }

    public class Button : ButtonBase
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>
        /// Checking one button of a group unchecks the others of that group in the same tree.
        /// </summary>
        internal override void OnChecked()
        {
            FrameworkElement root = this;
            while (root.ParentElement != null)
            {
                root = root.ParentElement;
            }
            Uncheck(root);
        }

        private void Uncheck(FrameworkElement element)
        {
            RadioButton other = element as RadioButton;
            // Buttons with no GroupName all match each other across the whole tree here, since
            // null equals null, whereas Silverlight groups such buttons only by their shared
            // parent.
            if (other != null && other != this && other.GroupName == GroupName)
            {
                other.IsChecked = false;
            }
            foreach (UIElement child in element.LogicalChildren)
            {
                if (child is FrameworkElement)
                {
                    Uncheck((FrameworkElement)child);
                }
            }
        }
    }

    public class ItemsControl : Control
    {
        private IEnumerable mItemsSource;

        /// <summary>
        /// ItemsSource="{Binding}": the items follow DataContext.
        /// </summary>
        internal bool BindsToDataContext { get; set; }

        public IEnumerable ItemsSource
        {
            get { return BindsToDataContext ? DataContext as IEnumerable : mItemsSource; }
            set { mItemsSource = value; }
        }

        public string DisplayMemberPath { get; set; }

        internal List<object> ItemList
        {
            get
            {
                List<object> items = new List<object>();
                if (ItemsSource != null)
                {
                    foreach (object item in ItemsSource)
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        internal string DisplayOf(object item)
        {
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath))
            {
                return Convert.ToString(item);
            }
            // Only a single property name is looked up here, while Silverlight reads
            // DisplayMemberPath as a binding path; a dotted path such as A.B works there, but here
            // GetProperty finds nothing and GetValue throws.
            return Convert.ToString(item.GetType().GetProperty(DisplayMemberPath).GetValue(item, null));
        }
    }

    public class ListBox : ItemsControl
    {
        private object mSelectedItem;

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                if (Equals(mSelectedItem, value))
                {
                    return;
                }
                mSelectedItem = value;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs());
                }
            }
        }

        public int SelectedIndex
        {
            get { return mSelectedItem == null ? -1 : ItemList.IndexOf(mSelectedItem); }
            set { SelectedItem = value < 0 ? null : ItemList[value]; }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void OnTap()
        {
            base.OnTap();
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? mIsChecked = false;

        public bool? IsChecked
        {
            get { return mIsChecked; }
            set
            {
                // Setting IsChecked raises no Checked or Unchecked event in this stub, unlike
                // Silverlight's ToggleButton.
                mIsChecked = value;
                if (value == true)
                {
                    OnChecked();
                }
            }
        }

        internal virtual void OnChecked()
        {
        }

        internal override void OnTap()
        {
            // A tap always checks the button, so a checked CheckBox stays checked, whereas
            // Silverlight's ToggleButton flips its state on each click.
            IsChecked = true;
            base.OnTap();
        }
    }

    public class Popup : FrameworkElement
    {
        private UIElement mChild;

        /// <summary>
        /// Opening or closing the popup is only a flag here and raises no Opened or Closed event,
        /// unlike Silverlight's Popup.
        /// </summary>
        public bool IsOpen { get; set; }

        public UIElement Child
        {
            get { return mChild; }
            set
            {
                Replace(mChild, value);
                mChild = value;
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return mChild != null ? new[] { mChild } : new UIElement[0]; }
        }

        internal override void AddChild(object child)
        {
            Child = (UIElement)child;
        }
    }
}
