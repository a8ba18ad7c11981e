/*
 * Base transaction: id, destination, size, a normalized path and a UTC creation timestamp.
 */
using System;

using Talritra.Factory;

using Most.Configuration.Model.Raw;

namespace Most.Configuration.Model.Transaction
{
	public class Transaction
	{
		public Transaction()
		{
			Timestamp = DateTime.UtcNow;
		}

		private string path;

		public DateTime Timestamp { get; set; }

		public int Id { get; set; }

		public string Destination { get; set; }

		/// <summary>
		/// Every path is normalized before it is stored, so reads return the normalized form.
		/// </summary>
		public string Path { get { return this.path; } set { this.path = Talritra.Factory.Path.Normalize(value); } }

		public long Size { get; set; }

		public object Clone()
		{
			// MemberwiseClone keeps the runtime type, so a cloned Move stays a Move.
			return MemberwiseClone();
		}
	}
}
