/*
 * Colors an Entry's background while it holds text. Attaching stores the Entry and subscribes to
 * TextChanged, and each change sets BackgroundColor to FilledColor when the new text is non-empty
 * and to transparent otherwise. Detaching unsubscribes and clears the stored Entry.
 */
using Xamarin.Forms;
namespace Dorridex.Behaviors
{
    public class ProfileEntryBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to transparent and binds two-way.
        /// </summary>
        public static readonly BindableProperty FilledColorProperty = BindableProperty.Create<ProfileEntryBehavior, Color>(p => p.FilledColor, Color.Transparent, BindingMode.TwoWay);

		public Color FilledColor
        {
            get { return (Color)GetValue(FilledColorProperty); }
            set { SetValue(FilledColorProperty, value); }
        }

        Entry _entry;
        protected override void OnAttachedTo(Entry bindable)
        {
            // Perform setup
            base.OnAttachedTo(bindable);
            _entry = bindable;
            // Color changes only inside the TextChanged handler, so text already present when the
            // behavior attaches stays uncolored until the next edit.
            _entry.TextChanged += BindableOnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            // Perform clean up
            base.OnDetachingFrom(bindable);
            _entry.TextChanged -= BindableOnTextChanged;
            _entry = null;
        }

        private void BindableOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            if (!string.IsNullOrEmpty(textChangedEventArgs.NewTextValue))
            {
                _entry.BackgroundColor = FilledColor;
            }
            else
            {
                _entry.BackgroundColor = Color.Transparent;
            }
        }
    }
}
