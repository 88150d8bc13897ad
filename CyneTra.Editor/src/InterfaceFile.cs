/*
 * Names one interface file by its path, together with the file's type and mode.
 */
namespace CyneTra.Editor.SWMM
{
    public class InterfaceFile
    {
        public InterfaceFileType FileType { get; set; }

        public InterfaceFileMode Mode { get; set; }

        public string File { get; set; }
    }
}
