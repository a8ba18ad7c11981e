/*
 * Extracts the name of the member a lambda reads, for example "Title" from () => Title, and throws
 * ArgumentException for any other body.
 */
using System;
using System.Linq.Expressions;

namespace Talritra.Application.ViewModel
{
  public static class ExpressionExtensions
  {
    public static string NameForProperty<TDelegate>(
       this Expression<TDelegate> propertyExpression)
    {
      Expression expression;

      // A conversion, such as boxing a value-type property to object, wraps the member access in a
      // UnaryExpression, so its operand is unwrapped first.
      if (propertyExpression.Body is UnaryExpression unaryExpression)
      {
        expression = unaryExpression.Operand;
      }
      else
      {
        expression = propertyExpression.Body;
      }

      if (!(expression is MemberExpression memberExpression))
      {
        throw new ArgumentException("Property must be a MemberExpression");
      }

      return memberExpression.Member.Name;
    }
  }
}
