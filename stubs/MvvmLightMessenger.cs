// Stand-in for MvvmLight (GalaSoft.MvvmLight.Messaging.Messenger): delivers each sent message to the actions registered for its type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        private readonly List<Tuple<object, Type, Delegate>> registrations = new List<Tuple<object, Type, Delegate>>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (registrations)
            {
                registrations.Add(Tuple.Create(recipient, typeof(TMessage), (Delegate)action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Action<TMessage>> actions;
            lock (registrations)
            {
                actions = registrations.Where(r => r.Item2 == typeof(TMessage)).Select(r => (Action<TMessage>)r.Item3).ToList();
            }
            foreach (Action<TMessage> action in actions)
            {
                action(message);
            }
        }
    }
}
