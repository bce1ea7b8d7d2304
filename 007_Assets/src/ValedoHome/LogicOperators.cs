/*
 * Compares two floats with an operator chosen at run time, for condition checks.
 */
namespace ValedoHome
{
	public static class LogicOperators
	{
		public enum LogicOperatorType
		{
			Equal,
			NotEqual,
			Less,
			LessOrEqual,
			Greater,
			GreaterOrEqual,
		}

		public static bool Evaluate(float lhs, LogicOperatorType op, float rhs)
		{
			switch (op)
			{
				case LogicOperatorType.NotEqual: return lhs != rhs;
				case LogicOperatorType.Less: return lhs < rhs;
				case LogicOperatorType.LessOrEqual: return lhs <= rhs;
				case LogicOperatorType.Greater: return lhs > rhs;
				case LogicOperatorType.GreaterOrEqual: return lhs >= rhs;
				// Equal is the default branch, so any unlisted operator value also tests exact
				// float equality, with no tolerance.
				default: return lhs == rhs;
			}
		}
	}
}
