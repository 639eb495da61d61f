/*
 * Decides which result definitions are grouped and how they are ordered. FilterResult returns true
 * for any name outside the allowed list. TransformResult rewraps each allowed definition as a
 * GroupedResultDefinition carrying the group chosen by GetResultGroup. SortResults keeps only
 * grouped definitions and orders them first by group rank and then by rank within the group.
 * IsEnabledByDefault is a static name lookup that does not depend on the instance list.
 */
namespace BeamPeek.UI;

using System.Collections.Generic;
using System.Linq;
using EvsaLix.Extensions;
using EvsaLix.UI.Results;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

public class BeamPeekResultsFilter : IResultFilter
{
    /// <summary>
    /// Membership here drives both FilterResult and TransformResult. A name added here also needs a
    /// case in GetResultGroup or it falls into laser, and a rank in GetResultSortOrder or it sorts
    /// last in its group. BeamTotal, for example, lands in laser with rank int.MaxValue, and
    /// BeamWidth lands in Frame (Quantitative) with the same rank.
    /// </summary>
    private readonly List<string> _allowedSharedResults = new List<string>
    {
        "powerEnergyTotal_PE_",
        "avg_PE_Density",
        "XAlignment",
        "YAlignment",
        "BeamTotal",
        "BeamWidth",
        "d4Sigma",
        "smallestAperture865",
        "percentOfPeak",
        "zlocation",
        "bpp",
        "bpM2",
        "bpk",
        "w02",
        "z02",
        "powerDensityWaist",
        "rayleigh",
        "theta02",
        "FocalPlaneOffset",
        "OpticalAxisX",
        "OpticalAxisY",
        "Ellipticity"
    };

    /// <summary>
    /// Matching is exact and case-sensitive: d4Sigma returns false, while D4Sigma returns true.
    /// </summary>
    public bool FilterResult(ResultDefinition resultDefinition) =>
        !_allowedSharedResults.Contains(resultDefinition.Identifier.Name);
        
    public IReadOnlyList<ResultDefinition> SortResults(IReadOnlyList<ResultDefinition> results)
    {
        // OfType drops every definition that is not a GroupedResultDefinition, so untransformed
        // results are missing from the output. OrderBy and ThenBy are stable, so ties keep their
        // input order. For example, Ellipticity (group 1, rank 7) comes before w02 (group 2, rank
        // 1).
        var sortedResults = results.OfType<GroupedResultDefinition>()
            .OrderBy(r => r, Compare.WithComparison<GroupedResultDefinition>((a, b) => GetGroupSortOrder(a).CompareTo(GetGroupSortOrder(b))))
            .ThenBy(r => r, Compare.WithComparison<GroupedResultDefinition>((a, b) => GetResultSortOrder(a).CompareTo(GetResultSortOrder(b))))
            .ToList();

        return sortedResults;
    }

    public ResultDefinition TransformResult(ResultDefinition resultDefinition)
    {

        // Only the group changes; the identifier, type, calculation, statistics support, hidden
        // flag and ISO reference are carried over. Names outside the list come back as the same
        // instance.
        if (_allowedSharedResults.Contains(resultDefinition.Identifier.Name))
        {
            return new GroupedResultDefinition(
                resultDefinition.Identifier,
                resultDefinition.ResultType,
                resultDefinition.Calculation, 
                GetResultGroup(resultDefinition.Identifier.Name), 
                resultDefinition.AreStatisticsSupported, 
                resultDefinition.IsHidden, 
                resultDefinition.IsoReference);
        }
        return resultDefinition;
    }

    /// <summary>
    /// Maps each name to one of three groups; any name without a case, such as BeamTotal, falls
    /// into laser.
    /// </summary>
    private string GetResultGroup(string resultName)
    {
        switch (resultName)
        {
            
            case "powerEnergyTotal_PE_":
            case "BeamWidth":
            case "d4Sigma":
            case "smallestAperture865":
            case "percentOfPeak":
            case "zlocation":
            case "XAlignment":
            case "YAlignment":
            case "avg_PE_Density":
            case "Ellipticity":
                return "Frame (Quantitative)";
            
            case "powerEnergyTotal":
            case "frameInfoPixelScale":
            case "frameInfoBitsPerPixel":
            case "w02":
            case "z02":
            case "powerDensityWaist":
            case "bpM2":
            case "theta02":
            case "rayleigh":
            case "bpp":
            case "bpk":
                return "laser";

            case "FocalPlaneOffset":
            case "OpticalAxisX":
            case "OpticalAxisY":
                return "Hardware";
                
            default:
                return "laser";
        }
    }

    /// <summary>
    /// Unknown groups get int.MaxValue, so they sort after Hardware and tie with one another.
    /// </summary>
    private int GetGroupSortOrder(GroupedResultDefinition result)
    {
        switch(result.Group)
        {
            case "Frame (Quantitative)":
                return 1;
            case "laser":
                return 2;
            case "Hardware":
                return 3;
            default:
                return int.MaxValue;
        }
    }

    /// <summary>
    /// The rank depends on both the group and the name: a name that is ranked under one group gets
    /// int.MaxValue if its definition carries a different group.
    /// </summary>
    private int GetResultSortOrder(GroupedResultDefinition result)
    {
        switch(result.Group)
        {
            case "Frame (Quantitative)":
                switch(result.Identifier.Name)
                {
                    // These three share rank 1, so their relative order comes from the input.
                    case "percentOfPeak":
                    case "smallestAperture865":
                    case "d4Sigma":
                        return 1;
                    case "zlocation":
                        return 2;
                    case "XAlignment":
                        return 3;
                    case "YAlignment":
                        return 4;
                    case "powerEnergyTotal_PE_":
                        return 5;
                    case "avg_PE_Density":
                        return 6;
                    case "Ellipticity":
                         return 7;
                    default:
                        return int.MaxValue;
                }
            case "laser":
                switch(result.Identifier.Name)
                {
                    case "w02":
                        return 1;
                    case "z02":
                        return 2;
                    case "powerDensityWaist":
                        return 3;
                    case "bpM2":
                        return 4;
                    case "theta02":
                        return 5;
                    case "rayleigh":
                        return 6;
                    case "bpp":
                        return 7;
                    case "bpk":
                        return 8;
                    default:
                        return int.MaxValue;
                }
            case "Hardware":
                switch(result.Identifier.Name)
                {
                    case "OpticalAxisX":
                        return 1;
                    case "OpticalAxisY":
                        return 2;
                    case "FocalPlaneOffset":
                        return 3;
                    default:
                        return int.MaxValue;
                }
            default:
                return int.MaxValue;
        }
    }

    /// <summary>
    /// This is separate from the allowed list: BeamTotal, BeamWidth, smallestAperture865,
    /// percentOfPeak, Ellipticity, OpticalAxisX and OpticalAxisY are all allowed but return false
    /// here.
    /// </summary>
    public static bool IsEnabledByDefault(string resultName)
    {
        return resultName switch
        {
            "w02"=>true,
            "z02" => true,
            "zlocation" => true,
            "d4Sigma" => true,
            "avg_PE_Density" => true,
            "XAlignment"=>true,
            "YAlignment"=> true,
            "powerEnergyTotal_PE_" => true,
            "powerDensityWaist" => true,
            "bpM2" => true,
            "theta02" => true,
            "bpk" => true,
            "bpp"=>true, 
            "rayleigh"=>true,
            "FocalPlaneOffset"=>true,
            _ => false
        };
    }
}
