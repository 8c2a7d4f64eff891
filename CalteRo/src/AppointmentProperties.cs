/*
 * Sorts the properties that AppointmentSchema declares by the Exchange version that introduced
 * them and by whether they load as first-class, and publishes layered read-only property sets for
 * callers. The static constructor fills both per-version tables once by reflection, using the
 * exclusion list and the MustBeExplicitlyLoaded flag. GetFirstClassPropertiesForType also removes
 * the recurrence properties for single appointments. AppointmentResolutionContext bundles an id
 * map and an attendee converter for batch resolution.
 */
namespace CalteRo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ExchangeWebServicesAbstractions;
	using ExchangeWebServicesAbstractions.Helpers;
	using Microsoft.Exchange.WebServices.Data;
	using SyreTor.Reflection;

	/// <summary>
	/// EWS, it is discovered, is kind of a half-abstraction - it will let you personally address any property which
	/// it doesn't work with merely by passing a PropertyDefinitionBase to any property value-handling method.
	/// Which means we can technically pass any extended property we want and get nothing back.  But it's nonfatal,
	/// so well...
	/// </summary>
	public static class AppointmentProperties
	{
		/// <summary>
		/// Both tables get a set for every ExchangeVersion value, so a lookup by a defined version
		/// always finds an entry, even if that entry is empty.
		/// </summary>
		static readonly Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>> supportedProperties =
			new Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>>();
		static readonly Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>> firstClassProperties =
			new Dictionary<ExchangeVersion, HashSet<PropertyDefinitionBase>>();
		/// <summary>
		/// Schema properties kept out of the first-class sets even when they lack the
		/// MustBeExplicitlyLoaded flag.
		/// </summary>
		static readonly HashSet<PropertyDefinitionBase> _nonFirstClassProperties = new HashSet<PropertyDefinitionBase>()
		{
			AppointmentSchema.StartTimeZone,
			AppointmentSchema.EndTimeZone,
			AppointmentSchema.AdjacentMeetings,
			AppointmentSchema.AdjacentMeetingCount,
			AppointmentSchema.AppointmentReplyTime,
			AppointmentSchema.ConflictingMeetings,
			AppointmentSchema.ConflictingMeetingCount,
			AppointmentSchema.EnhancedLocation,
			ItemSchema.IconIndex,
			AppointmentSchema.IsOnlineMeeting,
			AppointmentSchema.OriginalStart,
			ItemSchema.StoreEntryId,
			ItemSchema.ArchiveTag,
			ItemSchema.InReplyTo,
			ItemSchema.InternetMessageHeaders,
			AppointmentSchema.JoinOnlineMeetingUrl,
			AppointmentSchema.MeetingWorkspaceUrl,
			AppointmentSchema.NetShowUrl,
			AppointmentSchema.OnlineMeetingSettings,
			ItemSchema.PolicyTag,
			ItemSchema.Preview,
			ItemSchema.RetentionDate,
			AppointmentSchema.When
		};

		/// <summary>
		/// These are defined as first class but are unavailable in their default state for ordinary appointments.
		/// </summary>
		static readonly IEnumerable<PropertyDefinitionBase> _recurrenceProperties = new List<PropertyDefinitionBase>()
		{
			AppointmentSchema.Recurrence,
			AppointmentSchema.FirstOccurrence,
			AppointmentSchema.LastOccurrence,
			AppointmentSchema.ModifiedOccurrences,
			AppointmentSchema.DeletedOccurrences,
		};

		public static readonly PropertySet IdOnlyProperties = new PropertySet(BasePropertySet.IdOnly).AsReadOnly();
		public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties).AsReadOnly();
		public static readonly PropertySet DefaultProperties = new PropertySet(BasePropertySet.FirstClassProperties)
		{
			AppointmentSchema.StartTimeZone,
			ExchangeWebServicesAbstractions.Helpers.ExtendedProperties.PidLidCleanGlobalObjectId
		}.AsReadOnly();
		/// <summary>
		/// Each tier copies the previous tier's additional properties. So ExtendedProperties also
		/// holds StartTimeZone and PidLidCleanGlobalObjectId, and RecurringProperties holds all of
		/// these plus the recurrence fields.
		/// </summary>
		public static readonly PropertySet ExtendedProperties = new PropertySet(BasePropertySet.FirstClassProperties, DefaultProperties)
		{
			AppointmentSchema.OptionalAttendees,
			AppointmentSchema.RequiredAttendees,
			AppointmentSchema.Resources,
			ExchangeWebServicesAbstractions.Helpers.ExtendedProperties.Locations,
			AppointmentSchema.EnhancedLocation
		}.AsReadOnly();
		public static readonly PropertySet RecurringProperties = new PropertySet(BasePropertySet.FirstClassProperties, ExtendedProperties)
		{
			AppointmentSchema.Recurrence,
			AppointmentSchema.ModifiedOccurrences,
			AppointmentSchema.DeletedOccurrences,
			AppointmentSchema.FirstOccurrence,
			AppointmentSchema.LastOccurrence,
		}.AsReadOnly();

		static AppointmentProperties()
		{
			var flds = ReflectionHelper.GetPublicStaticFields(typeof(AppointmentSchema), true);
			var versions = ((ExchangeVersion[])Enum.GetValues(typeof(ExchangeVersion))).ToList();
			foreach (var v in versions)
			{
				supportedProperties[v] = new HashSet<PropertyDefinitionBase>();
				firstClassProperties[v] = new HashSet<PropertyDefinitionBase>();
			}

			foreach (var fld in flds)
			{
				// Public static fields that are not property definitions are skipped.
				var value = fld.GetValue(typeof(AppointmentSchema)) as PropertyDefinitionBase;
				if (value == null) continue;
				// A property is added to the version that introduced it and to every later one,
				// which relies on ExchangeVersion values rising with each release. For example, a
				// property introduced in Exchange2010 appears under Exchange2010 and
				// Exchange2010_SP1 but not under Exchange2007_SP1.
				foreach (var v in versions.Where(v => v >= value.Version))
				{
					supportedProperties[v].Add(value);
					if (IsFirstClassProperty(value)) firstClassProperties[v].Add(value);
				}
			}
		}

		/// <summary>
		/// Indexing throws KeyNotFoundException for a value outside the ExchangeVersion enum, since
		/// only defined members were given entries.
		/// </summary>
		public static IEnumerable<PropertyDefinitionBase> GetSupportedProperties(ExchangeVersion version) => supportedProperties[version];
		public static IEnumerable<PropertyDefinitionBase> GetAllFirstClassProperties(ExchangeVersion version) => firstClassProperties[version];
		public static IEnumerable<PropertyDefinitionBase> GetFirstClassPropertiesForType(ExchangeVersion version, AppointmentType type)
		{
			// Only Single drops the recurrence list; every other appointment type gets the full
			// first-class set for the version.
			if (type == AppointmentType.Single) return firstClassProperties[version].Except(_recurrenceProperties);
			return firstClassProperties[version];
		}

		/// <summary>
		/// A property is first-class when it is not on the exclusion list and is not flagged as
		/// requiring an explicit load.
		/// </summary>
		static bool IsFirstClassProperty(PropertyDefinitionBase property)
			=> !_nonFirstClassProperties.Contains(property) && !PropertyDefinitionBaseExtensions.HasFlag(property, PropertyDefinitionFlags.MustBeExplicitlyLoaded);
	}

	/// <summary>
	/// Convenience wrapper for caching various things while resolution happens in a batch
	/// </summary>
	public class AppointmentResolutionContext
	{
		/// <summary>
		/// Shared instance with no id map, so IdMappings is null here.
		/// </summary>
		internal static readonly AppointmentResolutionContext Empty = new AppointmentResolutionContext();

		public AppointmentIdMap IdMappings { get; }
		public AttendeeConverter AttendeeConverter { get; }

		AppointmentResolutionContext() { AttendeeConverter = new AttendeeConverter(); }

		/// <summary>
		/// Chains to the private constructor so that a fresh AttendeeConverter is created.
		/// </summary>
		public AppointmentResolutionContext(AppointmentIdMap idMappings) : this()
		{
			IdMappings = idMappings ?? throw new ArgumentNullException(nameof(idMappings));
		}

		/// <summary>
		/// Does not chain, so both arguments are required and a null in either one throws.
		/// </summary>
		public AppointmentResolutionContext(AppointmentIdMap idMappings, AttendeeConverter attendeeConverter)
		{
			IdMappings = idMappings ?? throw new ArgumentNullException(nameof(idMappings));
			AttendeeConverter = attendeeConverter ?? throw new ArgumentNullException(nameof(attendeeConverter));
		}
	}
}
