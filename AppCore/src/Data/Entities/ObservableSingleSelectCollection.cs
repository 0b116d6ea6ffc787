/*
 * Wraps each item in a SelectableObject inside an observable collection and tracks one selected
 * item, cached in _selectedObject for GetSelectedObject. The constructor marks the first item as
 * selected. SelectObject moves the mark by Equals. RemoveObject finds an item by reference and,
 * when that item was the selected one, passes the selection to a neighbour.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace AppCore.Data.Entities
{
    public class ObservableSingleSelectCollection<T>: ObservableCollection<SelectableObject<T>> where T: class
    {
        private T _selectedObject;

        public ObservableSingleSelectCollection(IEnumerable<T> enumerable, ICommand command)
        {
            foreach (var item in enumerable)
            {
                var selectableItem = new SelectableObject<T>(item);
                Add(selectableItem);

                // The command receives the SelectableObject wrapper, not the raw item. Each
                // foreach iteration captures its own wrapper, so every command targets its own
                // entry.
                selectableItem.ParentCommand = new MvxCommand(() => command.Execute(selectableItem));
            }

            // An empty source leaves nothing selected, and GetSelectedObject then returns null.
            if (Items.Count == 0)
                return;

            Items[0].Selected = true;
            _selectedObject = Items[0].Object;
        }

        /// <summary>
        /// Select an object in the observable collection
        /// </summary>
        /// <param name="selectedObject">the object to be selected</param>
        public void SelectObject(T selectedObject)
        {
            foreach (var itemObject in Items)
            {
                // Every wrapper is updated, so the old mark is cleared. If nothing equals
                // selectedObject, all marks are cleared while _selectedObject keeps its previous
                // value. Wrapped objects must be non-null because Equals is called on them.
                itemObject.Selected = itemObject.Object.Equals(selectedObject);
                if (itemObject.Selected)
                    _selectedObject = itemObject.Object;
            }
        }

        public void RemoveObject(T removableObject)
        {
            // Matches by reference, since == on a class-constrained T compares references, unlike
            // SelectObject, which uses Equals.
            var objectToRemove = Items.FirstOrDefault(x => x.Object == removableObject);

            if (objectToRemove != null)
            {
                // The index is taken before removal so the neighbour can still be found
                // afterwards.
                var indexOfRemovedItem = Items.IndexOf(objectToRemove);

                Remove(objectToRemove);

                if (!Items.Any())
                {
                    _selectedObject = default(T);
                }
                else if (_selectedObject == removableObject)
                {
                    // The item that moved into the removed slot takes the selection, or the one
                    // before it when the last item was removed. Example: A, B, C with C selected;
                    // removing C gives index 2 and count 2, so B is selected.
                    var indexOfNewItemToSelect = indexOfRemovedItem;

                    if (!(indexOfNewItemToSelect < Items.Count))
                        indexOfNewItemToSelect--;

                    SelectObject(Items.ElementAt(indexOfNewItemToSelect).Object);
                }
            }
        }

        /// <summary>
        /// Get an object that is currently selected in the observable collection
        /// </summary>
        public T GetSelectedObject()
        {
            return _selectedObject;
        }
    }
}
