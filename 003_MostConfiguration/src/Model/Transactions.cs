/*
 * Ordered list of transactions with a From source; Clone copies each transaction and keeps its
 * subtype.
 */
using System.Collections.Generic;

using Most.Configuration.Model.Transaction;

namespace Most.Configuration.Model
{
	public class Transactions : List<Transaction.Transaction>
	{
		public string From { get; set; }

		public object Clone()
		{
			Transactions clone = new Transactions
			{
				From = From
			};

			foreach(var toClone in this)
			{
				clone.Add((Transaction.Transaction)toClone.Clone());
			}

			return clone;
		}
	}
}
