/*
 * Holds a cancelled receipt from RMS deferred deletion: its id, its receipt number and the ids of
 * its deleted products.
 */
using System;
using System.Collections.ObjectModel;

namespace SailPlayPlugin.App.Models
{
	public class StornedOrder
	{
		public Guid Id { get; set; }

		// RMS /api/deferredDeletion/receipts '<receiptNumber>'
		public int Number { get; set; }

		// RMS /api/deferredDeletion/receipts deletedProducts
		public ReadOnlyCollection<StornedOrderItem> Items { get; set; }
	}

	public class StornedOrderItem
	{
		public Guid Id { get; set; }
	}
}
