using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace UI.Core.EventMessenger
{
    public sealed class Messenger
    {
        /// <summary>
        /// There is one entry per Subscribe call, so a handler subscribed twice is called twice.
        /// </summary>
        private readonly List<(Type Message, Type Subscriber, Delegate Handler)> _subscriptions = new List<(Type, Type, Delegate)>();

        public static Messenger Instance { get; } = new Messenger();

        public void Subscribe<T>(Type subscriber, Action<T> handler)
        {
            lock (_subscriptions)
                _subscriptions.Add((typeof(T), subscriber, handler));
        }

        public void UnSubscribe<T>(Type subscriber)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(x => x.Message == typeof(T) && x.Subscriber == subscriber);
        }

        // Every handler whose message type accepts T gets the message (Subscribe<EventArgs> hears all event args).
        public void Send<T>(T args)
        {
            List<Action<T>> handlers;
            lock (_subscriptions)
                handlers = _subscriptions.Select(x => x.Handler).OfType<Action<T>>().ToList();

            foreach (var handler in handlers)
                handler(args);
        }

        // Binds a property of a target to a parameter id: each change of it is sent as (parameterId, new value).
        public void Register<T>(T target, Expression<Func<T, object>> property, int parameterId) where T : INotifyPropertyChanged
        {
            // This unwraps the boxing conversion that Func<T, object> adds around value-type
            // properties. If the body isn't a member access, member is null and nothing is ever
            // sent.
            var member = ((property.Body as UnaryExpression)?.Operand ?? property.Body) as MemberExpression;
            var getter = property.Compile();
            target.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == member?.Member.Name)
                    Send(new KeyValuePair<int, object>(parameterId, getter(target)));
            };
        }
    }
}
