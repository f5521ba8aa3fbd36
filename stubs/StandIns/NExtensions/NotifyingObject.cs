// Replacement for the NExtensions library (not available): property-change notification and the
// expression helpers that name a property, written from the program's callers only.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using NExtensions.Phone;

namespace NExtensions.ViewModel
{
    public class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For a property read through a closure, such as n => Id; the parameter is not used.
        /// </summary>
        public void RaisePropertyChanged<TProperty>(Expression<Func<object, TProperty>> property)
        {
            RaisePropertyChanged(NotifyingObjectExtensions.GetMemberName(property.Body));
        }
    }

    public static class NotifyingObjectExtensions
    {
        public static string GetPropertyName<T, TProperty>(this T source, Expression<Func<T, TProperty>> property)
        {
            return GetMemberName(property.Body);
        }

        public static void RaisePropertyChanged<T, TProperty>(this T source, Expression<Func<T, TProperty>> property)
            where T : NotifyingObject
        {
            source.RaisePropertyChanged(GetMemberName(property.Body));
        }

        /// <summary>
        /// Stores the value in the field and raises the change, only when the value differs.
        /// </summary>
        public static void RaiseAndUpdateValueChangedProperty<T, TValue>(this T source, ref TValue field, TValue value, Expression<Func<T, TValue>> property)
            where T : NotifyingObject
        {
            if (Equals(field, value))
                return;
            field = value;
            source.RaisePropertyChanged(GetMemberName(property.Body));
        }

        public static TProperty LoadState<T, TProperty>(this T source, Expression<Func<T, TProperty>> property, TProperty defaultValue = default(TProperty))
            where T : PhoneViewModel
        {
            return source.LoadState(GetMemberName(property.Body), defaultValue);
        }

        public static void SaveState<T, TProperty>(this T source, Expression<Func<T, TProperty>> property, TProperty value)
            where T : PhoneViewModel
        {
            source.SaveState(GetMemberName(property.Body), value);
        }

        /// <summary>
        /// Runs the handler each time the source reports a change of the named property.
        /// </summary>
        public static void AddChangedHandler<T, TProperty>(this T source, Expression<Func<T, TProperty>> property, Action handler)
            where T : INotifyPropertyChanged
        {
            var name = GetMemberName(property.Body);
            source.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == name)
                    handler();
            };
        }

        internal static string GetMemberName(Expression body)
        {
            if (body is UnaryExpression unary)
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property or a field: " + body);
            return member.Member.Name;
        }
    }
}
