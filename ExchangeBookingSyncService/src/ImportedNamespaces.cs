// Placeholders: DatabaseContext.cs imports Tallerel.Logging and OrganizerAppointmentChangedHandler.cs
// imports Tallerel.Exchange.Events, but no type of theirs is used there. A using directive needs its
// namespace to exist, and an empty namespace of another assembly is not visible, so each is declared here.

namespace Tallerel.Logging { }
namespace Tallerel.Exchange.Events { }
