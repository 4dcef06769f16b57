/*
 * Two parameterless exception types with fixed messages, for corrupt data and invalid parameters.
 */
using System; 

namespace SevenZip
{
	class DataErrorException: System.ApplicationException
	{
		public DataErrorException(): base("Data Error") {}
	}

	class InvalidParamException: System.ApplicationException
	{
		public InvalidParamException(): base("Invalid Parameter") {}
	}
}
