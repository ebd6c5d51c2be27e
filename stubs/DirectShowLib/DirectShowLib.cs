// Stand-in for DirectShowLib, the .NET declarations of Windows' DirectShow: only what
// sdgraphbuilder.cs uses, so the recorder builds. There is no DirectShow here: no filter graph can
// be made, and no pin is ever found.
using System.Runtime.InteropServices;

namespace DirectShowLib
{
  public class FilterGraph { }

  public class AMMediaType { }

  public interface IPin { }

  public interface IBaseFilter { }

  public interface IEnumFilters
  {
    int Next(int cFilters, IBaseFilter[] ppFilter, out int pcFetched);
  }

  public interface IGraphBuilder
  {
    int AddFilter(IBaseFilter pFilter, string pName);
    int RemoveFilter(IBaseFilter pFilter);
    int EnumFilters(out IEnumFilters ppEnum);
    int Connect(IPin ppinOut, IPin ppinIn);
    int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt);
  }

  public interface IFilterGraph2 : IGraphBuilder { }

  public interface IMediaControl
  {
    int Run();
    int Stop();
  }

  public interface IFileSourceFilter
  {
    int Load(string pszFileName, AMMediaType pmt);
  }

  public interface IFileSinkFilter
  {
    int SetFileName(string pszFileName, AMMediaType pmt);
  }

  public static class DsError
  {
    public static void ThrowExceptionForHR(int hr)
    {
      if (hr < 0) Marshal.ThrowExceptionForHR(hr);
    }
  }

  public static class DsFindPin
  {
    public static IPin ByName(IBaseFilter vSource, string vPinName)
    {
      return null;
    }
  }

  public static class DsUtils
  {
    public static void FreeAMMediaType(AMMediaType mediaType) { }
  }
}
