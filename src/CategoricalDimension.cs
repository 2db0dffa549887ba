/*
 * Lists the categorical breakdowns that a report can use, such as device, geography, traffic
 * source and page content. Each member's Display attribute holds the Google API name with a "ga:"
 * prefix. NameForGoogle reads that attribute and removes the prefix, so the attribute text decides
 * the name that is produced, and the member name does not.
 */
using System.ComponentModel.DataAnnotations;

namespace SolreBex.Models;

/// <summary>
/// Members get the values 0, 1, 2 and so on, in declaration order, so inserting a member in the
/// middle renumbers every member after it.
/// </summary>
public enum CategoricalDimension
{
    // Users
    [Display(Name = "ga:userType")]
    UserType,

    // Tech
    [Display(Name = "ga:browser")]
    Browser,

    [Display(Name = "ga:browserVersion")]
    BrowserVersion,

    [Display(Name = "ga:operatingSystem")]
    OperatingSystem,

    [Display(Name = "ga:operatingSystemVersion")]
    OperatingSystemVersion,

    [Display(Name = "ga:mobileDeviceBranding")]
    MobileDeviceBranding,

    [Display(Name = "ga:mobileDeviceModel")]
    MobileDeviceModel,

    [Display(Name = "ga:deviceCategory")]
    DeviceCategory,

    // Source
    [Display(Name = "ga:socialNetwork")]
    ReferralSocialNetwork,

    // Content
    [Display(Name = "ga:pageTitle")]
    PageTitle,

    [Display(Name = "ga:pagePath")]
    PagePath,

    // Session
    [Display(Name = "ga:sessionCount")]
    SessionsCount,

    [Display(Name = "ga:daysSinceLastSession")]
    DaysSinceLastSession,

    [Display(Name = "ga:sessionDurationBucket")]
    SessionDurationBucket,

    // Geography
    [Display(Name = "ga:continent")]
    Continent,

    [Display(Name = "ga:subContinent")]
    SubContinent,

    [Display(Name = "ga:country")]
    Country,

    [Display(Name = "ga:region")]
    Region,

    [Display(Name = "ga:city")]
    City,

    /// <summary>
    /// Here the member name and the API name differ, and NameForGoogle yields "networkDomain".
    /// </summary>
    [Display(Name = "ga:networkDomain")]
    InternetServiceProvider,

    [Display(Name = "ga:language")]
    Language,

    [Display(Name = "ga:screenResolution")]
    ScreenResolution,

    // Other
    [Display(Name = "ga:newVsReturning")]
    NewVsReturning,

    [Display(Name = "ga:sourcePlatform")]
    SourcePlatform,

    [Display(Name = "ga:sessionSourceMedium")]
    SessionSourceMedium,

    [Display(Name = "ga:sessionSourcePlatform")]
    SessionSourcePlatform,
}
