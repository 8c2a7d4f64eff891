/*
 * Serves HTTP GET routes under "users" that report on the calendar monitors held by
 * App.MonitorManager. One route gives a count of monitors per status, and the others list monitor
 * states filtered by one status. Each route writes a caption and its data into the shared Model,
 * then negotiates the response. JSON requests get only the stats or the user list, while other
 * requests get the named view with the whole Model. The inactive and ignored routes always return
 * empty lists.
 */
using System.Dynamic;
using System.Linq;
using Nancy;

using CalteRo;

namespace ExchangeBookingSyncService
{
    public sealed class NancyUserModule : NancyModule
    {
        /// <summary>
        /// Routes only add or overwrite fields here, so a field set by one route stays on this
        /// object if the same instance later serves another route.
        /// </summary>
        public dynamic Model = new ExpandoObject();

        public NancyUserModule() : base("users")
        {
            Get("/", _ => 
            { 
                Model.Caption = "Users";
                // Each count calls GetMonitors again, so the five totals come from separate
                // enumerations and may not agree if monitor states change between calls.
                Model.Stats = new
                {
                    SumAll = App.MonitorManager.GetMonitors().Count(),
                    SumActive = App.MonitorManager.GetMonitors().Count(x => x.IsReady),
                    SumPending = App.MonitorManager.GetMonitors().Count(x => x.IsPendingInitialization),
                    SumInitializing = App.MonitorManager.GetMonitors().Count(x => x.IsInitializing),
                    SumFault = App.MonitorManager.GetMonitors().Count(x => App.MonitorManager.IsInErrorQueue(x))
                };
                // The JSON response carries Stats without Caption, while the UsersMain view
                // receives every field on Model.
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Stats = Model.Stats } ).WithView("UsersMain");
            });

            Get("/all", _ => 
            { 
                Model.Caption = "All users";
                // ToList takes the states at request time, so the view and the serializer both see
                // the same fixed list.
                Model.Users = App.MonitorManager.GetMonitors().Select(x => x.State).ToList();
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Users = Model.Users }).WithView("ListUsers");
            });

            Get("/active", _ => 
            {
                Model.Caption = "Active users";
                Model.Users = App.MonitorManager.GetMonitors().Where(x => x.IsReady).Select(x => x.State).ToList();
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Users = Model.Users }).WithView("ListUsers");
            });

            Get("/init", _ => 
            { 
                Model.Caption = "Users initializing";
                Model.Users = App.MonitorManager.GetMonitors().Where(x => x.IsInitializing).Select(x => x.State).ToList();
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Users = Model.Users }).WithView("ListUsers");
            });

            Get("/pending", _ => 
            {
                Model.Caption = "Users pending initialization";
                Model.Users = App.MonitorManager.GetMonitors().Where(x => x.IsPendingInitialization).Select(x => x.State).ToList();
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Users = Model.Users }).WithView("ListUsers");
            });

            Get("/errors", _ => 
            {
                Model.Caption = "Users in error queue";
                // Membership is decided by the manager's error queue rather than by a property of
                // the monitor itself.
                Model.Users = App.MonitorManager.GetMonitors().Where(x => App.MonitorManager.IsInErrorQueue(x)).Select(x => x.State).ToList();
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Users = Model.Users }).WithView("ListUsers");
            });

            Get("/inactive", _ => 
            { 
                Model.Caption = "Inactive users";
                // An empty typed list keeps Users present, so ListUsers and JSON clients see an
                // empty collection rather than a stale or missing field.
                Model.Users = Enumerable.Empty<CalendarMonitorState>().ToList();
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Users = Model.Users }).WithView("ListUsers");
            });

            Get("/ignored", _ => 
            { 
                Model.Caption = "Ignored users";
                Model.Users = Enumerable.Empty<CalendarMonitorState>().ToList();
                return Negotiate.WithModel(Model).WithMediaRangeModel("application/json", new { Users = Model.Users }).WithView("ListUsers");
            });
        }
    }
}
