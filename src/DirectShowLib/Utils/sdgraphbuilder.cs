/*
 * Records a network audio stream to a file. It builds a DirectShow graph with a source filter that
 * loads the stream URL and a dump filter that writes what it receives to a named file, joins their
 * named pins and runs the graph. Each build first tears down the previous graph through Decompose,
 * which also runs on every failure and on stop, so one instance holds at most one recording and
 * can be reused. Filters are created by COM class id, and any failure during building is reported
 * as false rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Collections;
using DirectShowLib;

using Log = MediaPortal.GUI.Library.Log;
using MediaPortal.Configuration;

namespace DirectShowLib.Utils
{
  /// <summary>
  /// Owns one filter graph and the two filters added to it; after each teardown the graph field is
  /// replaced with a new graph, not left null.
  /// </summary>
  public class SDgraphBuilder
  {
    /// <summary>
    /// Class id and graph name for the filter that writes the stream to disk.
    /// </summary>
    private static System.Guid m_MediaDumpGuid = new System.Guid("3E8868CB-5FE8-402C-AA90-CB1AC6AE3240");
    private static string m_MediaDumpName = "Cyberlink Dump Filter";
    /// <summary>
    /// Class id and graph name for the filter that loads the stream URL.
    /// </summary>
    private static System.Guid m_ScSourceGuid = new System.Guid("68F540E9-766F-44D2-AB07-E26CC6D27A79");
    private static string m_ScSourceName = "ShoutcastSource";

    /// <summary>
    /// Created with the instance; Decompose releases it and puts a fresh graph in its place.
    /// </summary>
    private IFilterGraph2 m_GraphBuilder = (IFilterGraph2) new FilterGraph();
    private IBaseFilter m_DestFilter = null;
    private IBaseFilter m_SourceFilter = null;
    /// <summary>
    /// ConnectFilters2Pins matches pin names exactly, so these must equal the filters' pin names
    /// character for character.
    /// </summary>
    private static string m_MediaDumpPinName = "Input";
    private static string m_ScSourcePinName = "Output";
    #region private methods

    /// <summary>
    /// The link demand requires direct callers to hold unmanaged code permission.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode=true)]
    private static IBaseFilter AddFilterFromClsid(IGraphBuilder graphBuilder, Guid clsid, string name)
    {
      IBaseFilter filter = null;
      if (graphBuilder != null)
      {
        try
        {
          // Creates the COM object from its class id; an unregistered id throws here, and the
          // catch turns that into a null result.
          filter = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
          // A failing HRESULT from AddFilter throws, so a filter that was created but not added is
          // released and null is returned.
          DsError.ThrowExceptionForHR(graphBuilder.AddFilter(filter, name));
        }
        catch
        {
          if (filter != null) 
          {
            Marshal.ReleaseComObject(filter);
            filter = null;
          }
        }
      }
      return filter;
    }

    #endregion
    #region public methods

    public bool BuildRecordGraph(string aSourceUrl, string aDestinationFilePath)
    {
      Decompose();
      try
      {
        // If creation failed, the filter is null and the casts below yield null, so the call
        // throws and the outer catch returns false.
        m_SourceFilter = AddFilterFromClsid(m_GraphBuilder, m_ScSourceGuid, m_ScSourceName);
        m_DestFilter = AddFilterFromClsid(m_GraphBuilder, m_MediaDumpGuid, m_MediaDumpName);
        AMMediaType aMtType = new AMMediaType();
        // Load must succeed before SetFileName, and both must succeed before pins are connected;
        // any nonzero result, positive success codes included, counts as failure.
        if (0 != (m_SourceFilter as IFileSourceFilter).Load(aSourceUrl, aMtType))
        {
          Decompose();
          DsUtils.FreeAMMediaType(aMtType);
          return false;
        }
        if (0 != (m_DestFilter as IFileSinkFilter).SetFileName(aDestinationFilePath, aMtType))
        {
          Decompose();
          DsUtils.FreeAMMediaType(aMtType);
          return false;
        }
        DsUtils.FreeAMMediaType(aMtType);

        // A missing pin makes this throw, and the catch below turns that into false.
        ConnectFilters2Pins(
          this.m_GraphBuilder, 
          this.m_SourceFilter, 
          m_ScSourcePinName, 
          this.m_DestFilter, 
          m_MediaDumpPinName, 
          true);

        // ThrowExceptionForHR throws only for negative HRESULTs, so a Run that returns a positive
        // success code still counts as started.
        DsError.ThrowExceptionForHR((m_GraphBuilder as IMediaControl).Run());
      }
      catch
      {
        Decompose();
        return false;
      }
      return true;
    }

    /// <summary>
    /// Connects a named output pin of one filter to a named input pin of another. Intelligent
    /// connect lets the graph insert intermediate filters, while the direct path needs the two pins
    /// to agree on their own. Null graph or filter arguments throw ArgumentNullException.
    /// </summary>
    public static void ConnectFilters2Pins(
      IGraphBuilder graphBuilder, 
      IBaseFilter upFilter,
      string sourcePinName, 
      IBaseFilter downFilter,
      string destPinName, 
      bool useIntelligentConnect)
    {
      if (graphBuilder == null)
      {
        throw new ArgumentNullException("graphBuilder");
      }
      if (upFilter == null)
      {
        throw new ArgumentNullException("upFilter");
      }              
      if (downFilter == null)
      {
        throw new ArgumentNullException("downFilter");
      }

      // Pins are looked up by exact name. If either pin is missing, nothing is connected and an
      // ArgumentException is raised.
      IPin upPin = DsFindPin.ByName(upFilter, sourcePinName);
      if (upPin != null)
      {
        IPin downPin = DsFindPin.ByName(downFilter, destPinName);
        if (downPin != null)
        {
          try
          {
            if (useIntelligentConnect)
            {
              DsError.ThrowExceptionForHR(graphBuilder.Connect(upPin, downPin));
            }
            else
            {
              // A null media type lets the two pins negotiate the format themselves.
              DsError.ThrowExceptionForHR(graphBuilder.ConnectDirect(upPin, downPin, null));
            }
          }
          finally
          {
            // Both pins are released whether or not the connection throws.
            Marshal.ReleaseComObject(upPin);
            Marshal.ReleaseComObject(downPin);
          }
        }
        else
        {
          // The upstream pin already found is released before throwing, so no pin reference is
          // left behind.
          Marshal.ReleaseComObject(upPin);
          throw new ArgumentException("no pin of that name", "destPinName");
        }
      }
      else
      {
        throw new ArgumentException("no pin of that name", "sourcePinName");
      }
    
    }

    /// <summary>
    /// Stops the graph, removes and releases every filter, the two held here too, then replaces
    /// the graph, so the object can be reused.
    /// </summary>
    private void Decompose()
    {
      (m_GraphBuilder as IMediaControl).Stop();
      // Filters are removed only after Stop, so none is taken out of a running graph.
      RemoveAllFilters(m_GraphBuilder);
      if (m_SourceFilter != null) Marshal.ReleaseComObject(m_SourceFilter);
      if (m_DestFilter != null) Marshal.ReleaseComObject(m_DestFilter);
      // Nulling both fields makes a second Decompose skip these releases.
      m_SourceFilter = m_DestFilter = null;
      Marshal.ReleaseComObject(m_GraphBuilder);
      m_GraphBuilder = (IFilterGraph2) new FilterGraph();
    }

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode=true)]
    public static void RemoveAllFilters(IGraphBuilder graphBuilder)
    {
      // Filters are collected first and removed only after the enumerator is released, so the
      // graph is not changed while it is being enumerated.
      ArrayList aFilterList = new ArrayList();
      if (graphBuilder != null)
      {
        IEnumFilters enumFilter;
        DsError.ThrowExceptionForHR(graphBuilder.EnumFilters(out enumFilter));
        try
        {
          IBaseFilter[] baseFilter = new IBaseFilter[1];
          int fetched = 0;
          // Next returns zero while it has fetched a filter; any other result ends the loop.
          while (enumFilter.Next(baseFilter.Length, baseFilter, out fetched) == 0)
          {
            aFilterList.Add(baseFilter[0]);
          }
        }
        finally
        {
          Marshal.ReleaseComObject(enumFilter);
        }
        foreach (IBaseFilter baseFilter in aFilterList)
        {
          graphBuilder.RemoveFilter(baseFilter);
          // Each enumerated filter carries its own reference, which is released after the filter
          // is removed.
          Marshal.ReleaseComObject(baseFilter);
        }
      }
    }

    /// <summary>
    /// Stops recording by tearing the graph down; the instance stays ready for another
    /// BuildRecordGraph call.
    /// </summary>
    public void StopRecordGraph()
    {
      Decompose();
    }

    public SDgraphBuilder()
    {
    }

    ~SDgraphBuilder()
    {
      // Only the graph held is let go: no graph is stopped or made on the finalizer thread.
      if (m_GraphBuilder != null)
      {
        Marshal.ReleaseComObject(m_GraphBuilder);
      }
    }

    #endregion
  }
}
