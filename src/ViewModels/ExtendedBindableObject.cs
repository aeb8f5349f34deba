/*
 * Lets bindable objects raise a property-change notification by passing the property as a lambda,
 * such as () => Title, so the compiler checks the name.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace CyreRo.ViewModels
{
    public abstract class ExtendedBindableObject : BindableObject
    {
        #region METHODS
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            string propertyName = GetMemberInfo(property).Name;
            OnPropertyChanged(propertyName);
        }

        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression operand;
            LambdaExpression lambdaExpression = (LambdaExpression)expression;

            // A Convert node wraps the member access when the lambda's type differs from the
            // property's type; any body that is not a member access makes the cast throw
            // InvalidCastException.
            if (lambdaExpression.Body is UnaryExpression)
            {
                UnaryExpression unaryExpression = (UnaryExpression)lambdaExpression.Body;
                operand = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                operand = (MemberExpression)lambdaExpression.Body;
            }

            return operand.Member;
        }
        #endregion
    }
}
