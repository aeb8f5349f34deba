/*
 * Links a view's event, chosen by name when the behavior is attached, to an ICommand. Attaching
 * finds the event by reflection and subscribes a handler of the event's own delegate type.
 * Detaching removes that same handler. Each firing runs Command with CommandParameter if the
 * command can execute.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using CyreRo.Behaviors.Base;

namespace CyreRo.Behaviors
{
    /// <summary>
    /// Runs Command when the named event of the attached view fires, with CommandParameter when
    /// one is bound.
    /// </summary>
    public class EventToCommandBehavior : BindableBehavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        EventInfo _eventInfo;
        Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void OnAttachedTo(View visualElement)
        {
            base.OnAttachedTo(visualElement);
            // EventName must be set before attaching and must name a public event of the view's
            // runtime type; otherwise this yields null and the next line throws.
            _eventInfo = visualElement.GetType().GetRuntimeEvent(EventName);
            // CreateDelegate rebinds OnEvent to the event's delegate type, for example
            // EventHandler<TextChangedEventArgs>, because its argument types derive from
            // OnEvent's.
            _handler = new EventHandler<EventArgs>(OnEvent).GetMethodInfo().CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(visualElement, _handler);
        }

        protected override void OnDetachingFrom(View view)
        {
            // This must be the stored delegate: a newly created one would not match, and the
            // handler would stay subscribed.
            _eventInfo.RemoveEventHandler(view, _handler);
            base.OnDetachingFrom(view);
        }

        void OnEvent(object sender, EventArgs eventArgs)
        {
            // The event's own arguments are dropped; only CommandParameter reaches the command.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
