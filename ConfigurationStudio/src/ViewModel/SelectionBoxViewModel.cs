/*
 * Holds what a selection prompt needs: a title, a description, an item collection, and two
 * property paths naming which member of each item is shown and which is taken as its value. All
 * are fixed by the constructor except SelectedValue.
 */
using GalaSoft.MvvmLight;
using System.Collections;

namespace ConfigurationStudio.ViewModel
{
    internal class SelectionBoxViewModel : ViewModelBase
    {
        public string Title { get; private set; }
        public string Description { get; private set; }
        public ICollection SelectionItems { get; private set; }
        public string DisplayMemberPath { get; private set; }
        public string SelectedValuePath { get; private set; }
        /// <summary>
        /// Publicly writable so a bound control can store the chosen value; the setter raises no
        /// change notification itself.
        /// </summary>
        public object SelectedValue { get; set; }

        public SelectionBoxViewModel(
            string title,
            string description,
            ICollection selectionItems,
            string displayMemberPath,
            string selectedValuePath,
            object initialSelectedValue)
        {
            this.Title = title;
            this.Description = description;
            this.SelectionItems = selectionItems;
            this.DisplayMemberPath = displayMemberPath;
            this.SelectedValuePath = selectedValuePath;
            this.SelectedValue = initialSelectedValue;
        }
    }
}
