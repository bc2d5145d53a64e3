/*
 * A StackLayout that runs a bindable command when tapped. The constructor attaches a tap
 * recognizer that calls TapCommand with a null parameter.
 */
using Xamarin.Forms;
using System.Windows.Input;

namespace Dorridex.Controls
{
    public class ClickableStackLayout : StackLayout
    {
        /// <summary>
        /// The default is a do-nothing Command, so a tap on a layout with no bound command still
        /// has something to execute.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create<ClickableStackLayout, ICommand>(c => c.TapCommand, new Command(() => { }));

        public ICommand TapCommand
        {
            get { return (ICommand)GetValue(TapCommandProperty); }
            set { SetValue(TapCommandProperty, value); }
        }

        public ClickableStackLayout()
        {
            var tapRecog = new TapGestureRecognizer();
            tapRecog.Tapped += (sender, args) => { TapCommand.Execute(null); };

            GestureRecognizers.Add(tapRecog);
        }

    }
}
