/*
 * Brings appointments up to a requested property set, fetching them again from the server only
 * when their loaded properties fall short. The static Bind and BindAll entry points check their
 * arguments and build a binder over the appointments and a service factory. The private Bind
 * expands the wanted set and the set each appointment was loaded with, then compares them. It
 * binds every lacking item in one BindToItems call and swaps each result in at its original
 * position.
 */
namespace CalteRo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ExchangeWebServicesAbstractions;
	using Microsoft.Exchange.WebServices.Data;
	using Tallerel;

	/// <summary>
	/// Binds appointments while ensuring they have all the data their actual nature indicates.
	/// </summary>
	public class AppointmentBinder
	{
		/// <summary>
		/// Base expansion used for IdOnly property sets in place of the first-class list.
		/// </summary>
		static readonly IEnumerable<PropertyDefinitionBase> _idOnlyProperties =
			new List<PropertyDefinitionBase>() { ItemSchema.Id };

		readonly IEnumerable<AppointmentBase> _appointments;
		readonly Func<ExchangeBaseService> _serviceFactory;

		AppointmentBinder(IEnumerable<AppointmentBase> appointments, Func<ExchangeBaseService> serviceFactory)
		{
			_appointments = appointments;
			_serviceFactory = serviceFactory;
		}

		/// <summary>
		/// Returns a new list in input order. The factory is invoked only when at least one
		/// appointment needs rebinding, so nothing is fetched when all are already complete.
		/// </summary>
		IEnumerable<AppointmentBase> Bind(PropertySet propertySet)
		{
			var results = new List<AppointmentBase>(_appointments);
			var requiresBinding = new List<int>();

			for (int i = 0; i < results.Count; i++)
			{
				var x = results[i];
				// The superset test is the quick check for a result which has _less_ than what we're looking for.
				var neededProperties = ExpandPropertySet(x, propertySet);
				var actualProperties = ExpandPropertySet(x, x.GetRequestedPropertySet());

				// Example: asking for RecurringProperties from a recurring appointment that was
				// loaded with FirstClassProperties leaves Recurrence missing, so its index is
				// queued.
				if (!actualProperties.IsSupersetOf(neededProperties)) requiresBinding.Add(i);
			}

			if (requiresBinding.Count > 0)
			{
				var service = _serviceFactory();
				var ids = requiresBinding.Select(x => results[x].Id).ToList();
				// Responses are matched to requiresBinding by position, so the ids list must keep
				// that order.
				var bindingResults = service.BindToItems(ids, propertySet).Select(x => x.Item).ToList();

				for (int i = 0; i < requiresBinding.Count; i++)
				{
					var index = requiresBinding[i];
					var appointment = bindingResults[i] as AppointmentBase;
					// A null or non-appointment result leaves the originally supplied appointment
					// in place.
					if (appointment == null)
					{
						Log.Info(UncategorizedLogEvents.Uncategorized_193, "Binding of appointment yielded null - it might have been deleted!");
						continue;
					}
					results[index] = appointment;
				}
			}

			return results;
		}

		/// <summary>
		/// An appointment without a loaded AppointmentType counts as Single, which drops the
		/// recurrence properties from the first-class base. The explicitly listed properties are
		/// then added on top.
		/// </summary>
		HashSet<PropertyDefinitionBase> ExpandPropertySet(AppointmentBase appointment, PropertySet propertySet)
		{
			if (!appointment.TryGetProperty(AppointmentSchema.AppointmentType, out AppointmentType type)) type = AppointmentType.Single;
			var result = new HashSet<PropertyDefinitionBase>(propertySet.BasePropertySet == BasePropertySet.IdOnly ?
				_idOnlyProperties :
				AppointmentProperties.GetFirstClassPropertiesForType(appointment.Service.RequestedServerVersion, type));

			propertySet.ForEach(p => result.Add(p));
			return result;
		}

		public static AppointmentBase Bind(AppointmentBase appointment, PropertySet propertySet)
		{
			return Bind(() => appointment.Service, appointment, propertySet);
		}

		public static AppointmentBase Bind(ExchangeBaseService service, AppointmentBase appointment, PropertySet propertySet)
		{
			if (service == null) throw new ArgumentNullException("service");
			return Bind(() => service, appointment, propertySet);
		}

		public static AppointmentBase Bind(Func<ExchangeBaseService> serviceFactory, AppointmentBase appointment, PropertySet propertySet)
		{
			if (serviceFactory == null) throw new ArgumentNullException("serviceFactory");
			if (appointment == null) throw new ArgumentNullException("appointment");
			if (propertySet == null) throw new ArgumentNullException("propertySet");

			var binder = new AppointmentBinder(appointment.ToEnumerable(), serviceFactory);
			// Single enforces that exactly one result comes back for the one input.
			return binder.Bind(propertySet).Single();
		}

		public static IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service, IEnumerable<AppointmentBase> appointments, PropertySet propertySet)
		{
			if (service == null) throw new ArgumentNullException("service");
			return BindAll(() => service, appointments, propertySet);
		}

		public static IEnumerable<AppointmentBase> BindAll(Func<ExchangeBaseService> serviceFactory, IEnumerable<AppointmentBase> appointments, PropertySet propertySet)
		{
			if (serviceFactory == null) throw new ArgumentNullException("serviceFactory");
			if (appointments == null) throw new ArgumentNullException("appointments");
			if (propertySet == null) throw new ArgumentNullException("propertySet");

			var binder = new AppointmentBinder(appointments, serviceFactory);
			return binder.Bind(propertySet);
		}
	}
}
