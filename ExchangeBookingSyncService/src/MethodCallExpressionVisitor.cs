/*
 * Walks an expression tree and keeps the name of a method call it finds. Each visited call
 * overwrites the property, so the last one visited wins.
 */
using System.Linq.Expressions;

namespace ExchangeBookingSyncService
{
	internal class MethodCallExpressionVisitor : ExpressionVisitor
	{
		#region Properties

		public string CalledMethodName { get; private set; }

		protected override Expression VisitInvocation(InvocationExpression node)
		{
			return base.VisitInvocation(node);
		}

		protected override Expression VisitMethodCall(MethodCallExpression node)
		{
			// The name is stored before the base class visits the object and the arguments, so in
			// x => Foo(Bar()) the visit of Bar comes later and leaves "Bar".
			CalledMethodName = node.Method.Name;

			return base.VisitMethodCall(node);
		}

		protected override Expression VisitConstant(ConstantExpression node)
		{
			return base.VisitConstant(node);
		}

		#endregion
	}
}
