/*
 * A Picker whose entries come from a bindable list of strings. Whenever ItemSource changes, the
 * static change callback clears the picker's Items and copies the new list in, in order.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dorridex.Controls
{
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create<CustomPicker, IList<String>>(
                c => c.ItemSource, new List<string>(), BindingMode.OneWay,
                null, PropertyChanged);

        public IList<String> ItemSource
        {
            get { return (IList<String>)GetValue(ItemSourceProperty); }
            set { SetValue(ItemSourceProperty, value); }
        }


        /// <summary>
        /// Replaces the entries rather than merging them, so duplicate strings in the list show up
        /// as duplicate entries. The old list is ignored.
        /// </summary>
        static void PropertyChanged(BindableObject bindable, IList<String> oldValue,
            IList<String> newValue)
        {

            var picker = bindable as Picker;
            if (picker == null)
                return;

            picker.Items.Clear();
            foreach (var item in newValue)
            {
                picker.Items.Add(item);
            }

        }

    }
}
