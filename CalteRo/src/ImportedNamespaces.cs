// Placeholders: these namespaces are imported by files of this part (e.g. CalendarMonitorManager.cs,
// AppointmentIdMapExtensions.cs, CalendarMonitorErrorQueue.cs), but no type of theirs is used there.
// A using directive needs its namespace to exist, so each is declared here, empty.

namespace Tallerel.Logging { }
namespace Tallerel.Javascript { }
namespace Tallerel.PersistentQueues.Sql { }
namespace Tallerel.Extensions { }
namespace SyreTor.Commons { }
namespace TallerelSync.SyncEngine.IO { }
