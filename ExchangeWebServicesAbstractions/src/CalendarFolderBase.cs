using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Represents a calendar folder in the Exchange store. This class is a wrapper for the <see cref="Folder"/> class with the <see cref="FolderClass"/> set to IPF.Appointment.  
    /// </summary>
    public abstract class CalendarFolderBase : FolderBase
    {
        /// <summary>
        /// Binds to an existing calendar folder and loads the first class of properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the folder.</param>
        /// <param name="id">The Id of the folder to bind to.</param>
        /// <returns>A CalendarFolderBase object representing the folder corresponding to the specified Id.</returns>
        public static CalendarFolderBase Bind(ExchangeBaseService service, FolderId id)
        {
            // This cast throws InvalidCastException if the service returns a FolderBase that is
            // not a CalendarFolderBase.
            return (CalendarFolderBase)service.BindFolder(id);
        }

        /// <summary>
        /// Binds to an existing calendar folder and loads the first class of properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the folder.</param>
        /// <param name="name">The WellKnownFolderName of the folder to bind to.</param>
        /// <returns>A CalendarFolderBase object representing the folder corresponding to the specified WellKnownFolderName.</returns>
        public static CalendarFolderBase Bind(ExchangeBaseService service, WellKnownFolderName name)
        {
            // Same cast as above: the bound well-known folder must come back as a
            // CalendarFolderBase.
            return (CalendarFolderBase)service.BindFolder(name);
        }


        /// <summary>
        /// Binds to an existing calendar folder, and loads properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the folder.</param>
        /// <param name="id">The Id of the folder to bind to.</param>
        /// <param name="propertySet">The set of properties to load.</param>
        /// <returns>A CalendarFolderBase object representing the folder corresponding the specified Id.</returns>
        public static CalendarFolderBase Bind(ExchangeBaseService service, FolderId id, PropertySet propertySet)
        {
            // Loads only the given property set; the cast has the same requirement.
            return (CalendarFolderBase)service.BindFolder(id, propertySet);
        }

        /// <summary>
        /// Binds to an existing calendar folder, and loads properties.
        /// </summary>
        /// <param name="service">The service to use to bind to the folder.</param>
        /// <param name="name">The WellKnownFolderName of the folder to bind to.</param>
        /// <param name="propertySet">The set of properties to load.</param>
        /// <returns>A CalendarFolderBase object representing the folder corresponding the specified WellKnownFolderName.</returns>
        public static CalendarFolderBase Bind(ExchangeBaseService service, WellKnownFolderName name, PropertySet propertySet)
        {
            // Same cast requirement for a well-known folder bound with a property set.
            return (CalendarFolderBase)service.BindFolder(name, propertySet);
        }


        /// <summary>
        /// Finds the appointments in the current calendar folder.
        /// </summary>
        /// <param name="view">The calendar view, which controls the number of appointments returned.</param>
        /// <returns>The results holding the appointments found.</returns>
        virtual public FindItemsResultsBase<AppointmentBase> FindAppointments(CalendarView view)
        {
            // Throws unless a subclass overrides it; how many appointments come back depends on
            // the CalendarView.
            throw new System.NotImplementedException();
        }
    }
}
