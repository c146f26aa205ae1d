using System;

namespace SeltaVo.Validation
{
	/// <summary>
	/// Represents a type of exception raised when attempting to execute a Function
	/// </summary>
	public class FunctionExecption : Exception
	{
		/// <summary>
		/// Initializes a new instance of the FunctionExecption class. This takes a message describing the execption that occured.
		/// </summary>
		/// <param name="message">Message describing the execption that occured</param>
		public FunctionExecption(string message) : base(message)
		{

		}

		/// <summary>
		/// Initializes a new instance of the FunctionExecption class. This takes a message describing the execption that occured, and the initial exception object that initiated this exception.
		/// </summary>
		/// <param name="message">Message describing the execption that occured</param>
		/// <param name="inner">Orginal execption that is the cause of the current execption</param>
		public FunctionExecption(string message, Exception inner) : base(message, inner)
		{

		}
	}
}
