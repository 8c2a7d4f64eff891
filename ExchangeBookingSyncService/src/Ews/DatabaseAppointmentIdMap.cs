/*
 * Supplies the base appointment-id map with its database, a new context from
 * DatabaseContext.Create each time the base asks for one.
 */
using CalteRo;

namespace ExchangeBookingSyncService.Ews
{
	public class DatabaseAppointmentIdMap : BaseDatabaseAppointmentIdMap
	{
		#region  Methods

		protected override IDbAppointmentIdMapping CreateDb()
		{
			return DatabaseContext.Create();
		}

		#endregion
	}
}
