/*
 * Holds a single card identifier as a settable long property.
 */
namespace Scenarios.IAPI
{
	public class Card
	{
		#region Properties
		public long CardId { get; set; }
		#endregion
	}
}
