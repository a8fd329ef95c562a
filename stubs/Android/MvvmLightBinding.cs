// Plain stand-in for MvvmLight's Android binding helpers (GalaSoft.MvvmLight.Helpers in the
// platform assembly, which MvvmLightLibsStd10 does not hold): SetBinding on a view model
// property, WhenSourceChanges and ConvertSourceToTarget, over INotifyPropertyChanged.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace GalaSoft.MvvmLight.Helpers
{
    public abstract class Binding
    {
        public abstract void Detach();
    }

    /// <summary>Follows one property of a source object, as in () => _viewModel.IsLoading.</summary>
    public class Binding<TSource, TTarget> : Binding
    {
        private readonly INotifyPropertyChanged _source;
        private readonly PropertyInfo _property;
        private readonly Expression<Func<TTarget>> _target;
        private Action _onChange;

        internal Binding(Expression<Func<TSource>> source, Expression<Func<TTarget>> target)
        {
            var member = (MemberExpression)source.Body;
            _source = (INotifyPropertyChanged)Owner(member);
            _property = (PropertyInfo)member.Member;
            _target = target;
            _source.PropertyChanged += SourceChanged;
        }

        /// <summary>Runs the callback each time the source property changes.</summary>
        public Binding<TSource, TTarget> WhenSourceChanges(Action callback)
        {
            _onChange = callback;
            return this;
        }

        /// <summary>Sets the target property to the converted source value, now and on each change.</summary>
        public Binding<TSource, TTarget> ConvertSourceToTarget(Func<TSource, TTarget> convert)
        {
            var target = (MemberExpression)_target.Body;
            _onChange = () => ((PropertyInfo)target.Member).SetValue(Owner(target), convert((TSource)_property.GetValue(_source)));
            _onChange();
            return this;
        }

        public override void Detach() => _source.PropertyChanged -= SourceChanged;

        private static object Owner(MemberExpression member) => Expression.Lambda(member.Expression).Compile().DynamicInvoke();

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _property.Name)
            {
                _onChange?.Invoke();
            }
        }
    }

    public static class BindingExtensions
    {
        public static Binding<TSource, TSource> SetBinding<TSource>(this object target, Expression<Func<TSource>> sourcePropertyExpression) =>
            new Binding<TSource, TSource>(sourcePropertyExpression, null);

        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object target,
            Expression<Func<TSource>> sourcePropertyExpression, Expression<Func<TTarget>> targetPropertyExpression) =>
            new Binding<TSource, TTarget>(sourcePropertyExpression, targetPropertyExpression);
    }
}
