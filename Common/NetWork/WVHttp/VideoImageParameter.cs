namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Parameters of a video image request (none at present).
    /// </summary>
    public class VideoImageParameter
    {
    }
}
