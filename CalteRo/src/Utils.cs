/*
 * Provides an email pattern check plus helpers that turn a delegate into a 'Type.Method' name for
 * logging, reducing lambda names of the form '<Run>b__0' to 'Run'.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq.Expressions;

namespace CalteRo
{
	public class Utils
	{
		public static readonly Regex EmailRegex = new Regex("^(([^<>()[\\]\\\\.,;:\\s@\\\"]+(\\.[^<>()[\\]\\\\.,;:\\s@\\\"]+)*)|(\\\".+\\\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\])|((([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,})|([a-zA-Z\\-0-9]{3,})))$", RegexOptions.Compiled);

		public static bool IsValidEmailAddress(string emailAddress)
		{
			return EmailRegex.IsMatch(emailAddress);
		}

		internal static string GetCalledMethodName(Action action)
		{
			string methodName = GetMethodName(action.Method);
			// When the method sits in a nested closure type, the enclosing type's name is used
			// instead.
			return (action.Method.DeclaringType.DeclaringType ?? action.Method.DeclaringType).Name + "." + methodName;
		}

		internal static string GetCalledMethodName<T>(Func<T> call)
		{
			Expression<Func<T>> expression;
			// A static method gets a call without an instance; an instance method is called on its
			// target wrapped as a constant. The visitor then reads the method from that call.
			if (call.Target == null)
			{
				expression = Expression.Lambda<Func<T>>(Expression.Call(call.Method, Array.Empty<Expression>()), Array.Empty<ParameterExpression>());
			}
			else
			{
				expression = Expression.Lambda<Func<T>>(Expression.Call(Expression.Constant(call.Target), call.Method), Array.Empty<ParameterExpression>());
			}
			MethodCallExpressionVisitor methodCallExpressionVisitor = new MethodCallExpressionVisitor();
			methodCallExpressionVisitor.Visit(expression);
			return methodCallExpressionVisitor.CalledMethodName;
		}

		private static string GetMethodName(MethodInfo method)
		{
			try
			{
				// Takes the text between the first character and the first '>'. A name with no '>'
				// makes Substring throw, and the plain name is returned, so 'Run' stays 'Run'.
				string name = method.Name.Substring(1);
				return name.Substring(0, name.IndexOf('>'));
			}
			catch
			{
				return method.Name;
			}
		}

		private static string GetMethodOwner(MethodCallExpression node)
		{
			string ownerName = node.Method.DeclaringType.Name;
			if (ownerName.StartsWith("<>"))
			{
				if (node.Object.Type.DeclaringType != null)
				{
					ownerName = node.Object.Type.DeclaringType.Name;
				}
				else
				{
					ownerName = node.Object.Type.Name;
				}
			}
			return ownerName;
		}

		private class MethodCallExpressionVisitor : ExpressionVisitor
		{
			public string CalledMethodName { get; private set; }
			protected override Expression VisitMethodCall(MethodCallExpression node)
			{
				string methodName = GetMethodName(node.Method);
				CalledMethodName = GetDeclaringTypeName(node) + "." + methodName;
				return base.VisitMethodCall(node);
			}

			private static string GetDeclaringTypeName(MethodCallExpression node)
			{
				// Uses the instance type if there is one, otherwise the declaring type, then steps
				// out one nesting level, so a closure class nested in Worker reports 'Worker'.
				Type type = node.Object?.Type ?? node.Method.DeclaringType;
				if (type.DeclaringType != null)
				{
					type = type.DeclaringType;
				}
				return type.Name;
			}
		}
	}
}
