// Common: a small working replacement for the maker's shared library, written from the program's calls.
namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Parameters of a video image request (none at present).
    /// </summary>
    public class VideoImageParameter
    {
    }
}
