/*
 * Holds a pool identifier together with its pool type name.
 */
namespace Scenarios.IAPI
{
	public class Pool
	{
		#region Properties
		public long PoolId { get; set; }
		public string PoolTypeName { get; set; }
		#endregion
	}
}
