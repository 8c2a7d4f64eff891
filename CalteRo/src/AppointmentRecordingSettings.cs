/*
 * Holds a target directory and a flag saying whether recording is on.
 */
using Tallerel.IO;

namespace CalteRo
{
    public class AppointmentRecordingSettings
    {
        public DirectoryPath RecordDirectory { get; set; }
        public bool Record { get; set; }
    }
}
