/*
 * Holds an order as it appears in scenario JSON, with ids and enum choices as strings. It converts
 * that order into the secure service's SimpleOrderRequest.
 */
using System;

namespace Scenarios.RetailAPI
{
	public class NewAPIOrder
	{
		public string marketId
		{ get; set; }

		public double odds
		{ get; set; }

		public double stake
		{ get; set; }

		public double ticketReturns
		{ get; set; }

		public string selectionId
		{
			get; set;
		}

		public string bettingType
		{ get; set; }

		public string buyOrSell
		{ get; set; }

		public long retailBetId
		{
			get; set;
		}

		/// <summary>
		/// Enum.Parse is case-sensitive and throws ArgumentException on an unknown name, so "Buy"
		/// must match a BuyOrSell member exactly. Convert.ToInt64 turns "12345" into 12345, throws
		/// FormatException on non-numeric text and gives 0 for null.
		/// </summary>
		public ExternalApi.Director.SecureService.SimpleOrderRequest ToSimpleOrderRequest()
		{
			return new ExternalApi.Director.SecureService.SimpleOrderRequest
			{
				bettingType = (ExternalApi.Director.SecureService.BettingTypes)System.Enum.Parse(typeof(ExternalApi.Director.SecureService.BettingTypes), bettingType),
				buyOrSell = (ExternalApi.Director.SecureService.BuyOrSell)System.Enum.Parse(typeof(ExternalApi.Director.SecureService.BuyOrSell), buyOrSell),
				marketId = Convert.ToInt64(marketId),
				odds = odds,
				selectionId = Convert.ToInt64(selectionId),
				retailBetId = retailBetId,
				stake = stake,
				ticketReturns = ticketReturns
			};
		}

		public ExternalApi.Director.SecureService.SimpleOrder ToSimpleOrder()
		{
			return new ExternalApi.Director.SecureService.SimpleOrder
			{
			};
		}
	}
}
