/*
 * Filters, orders and summarizes performance test responses. FilterPerfTests keeps one kind of
 * test, optionally only those with status DONE. GetLatestTest then sorts the filtered list with
 * PerfTestOldestFirstComparer, which orders by ascending CreationTime, and takes the last item.
 * GetSpeed and GetMaxSpeedTestResult turn raw Result values into speeds by dividing by 125000. The
 * methods copy or query into new lists, so the caller's collection is never reordered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using IO.Swagger.Model;

namespace BrivoNex.Helpers
{
    public class PerformanceTestUtilities
    {
        public PerftestResponse NewestDownloadTest { get; set; }
        public PerftestResponse NewestUploadTest { get; set; }
        public List<PerftestResponse> AllPerformanceTests { get; set; }

        public PerformanceTestUtilities()
        {
        }

        /// <summary>
        /// The copy is sorted by ascending CreationTime, so the newest test sits at the last index,
        /// which is where GetLatestTest reads it. A null list throws from the List constructor.
        /// </summary>
        public ICollection<PerftestResponse> SortPerfTestsByLatest(ICollection<PerftestResponse> list)
        {
            var tempList = new List<PerftestResponse>(list);
            // List.Sort is not stable, so tests that share a CreationTime can come out in either
            // order.
            tempList.Sort(new PerfTestOldestFirstComparer());
            return tempList;
        }

        /// <summary>
        /// Every branch builds a new List, and GetLatestTest relies on this when it casts the
        /// result with as.
        /// </summary>
        public ICollection<PerftestResponse> FilterPerfTests(ICollection<PerftestResponse> list, string filterType, bool completedOnly)
        {
            var tempList = new List<PerftestResponse>(list);
            var returnList = new List<PerftestResponse>();

            // "manual" matches on CreationType while the other cases match on Type, so a manual
            // run of any test type passes the manual filter.
            switch (filterType)
            {
                case "manual":
                    {
                        if (completedOnly)
                        {
                            returnList = tempList.Where(x => x.CreationType.Equals(PerftestResponse.CreationTypeEnum.MANUAL) && x.Status.Equals(PerftestStatus.DONE))
                              .Select(x => x)
                              .ToList();
                        }
                        else
                        {
                            returnList = tempList.Where(x => x.CreationType.Equals(PerftestResponse.CreationTypeEnum.MANUAL))
                              .Select(x => x)
                              .ToList();
                        }
                    }
                    break;
                case "upload":
                    {
                        if (completedOnly)
                        {
                            returnList = tempList.Where(x => x.Type.Equals(PerftestType.UPLOAD) && x.Status.Equals(PerftestStatus.DONE))
                              .Select(x => x)
                              .ToList();
                        }
                        else
                        {
                            returnList = tempList.Where(x => x.Type.Equals(PerftestType.UPLOAD))
                              .Select(x => x)
                              .ToList();
                        }
                    }
                    break;
                case "latency":
                    {
                        if (completedOnly)
                        {
                            returnList = tempList.Where(x => x.Type.Equals(PerftestType.LATENCY) && x.Status.Equals(PerftestStatus.DONE))
                              .Select(x => x)
                              .ToList();
                        }
                        else
                        {
                            returnList = tempList.Where(x => x.Type.Equals(PerftestType.LATENCY))
                              .Select(x => x)
                              .ToList();
                        }
                    }
                    break;
                case "download":
                // A null or unrecognized filterType lands here and is treated as a download
                // filter.
                default:
                    {
                        if (completedOnly)
                        {
                            returnList = tempList.Where(x => x.Type.Equals(PerftestType.DOWNLOAD) && x.Status.Equals(PerftestStatus.DONE))
                              .Select(x => x)
                              .ToList();
                        }
                        else
                        {
                            returnList = tempList.Where(x => x.Type.Equals(PerftestType.DOWNLOAD))
                              .Select(x => x)
                              .ToList();
                        }
                    }
                    break;
            }
            return returnList;
        }

        /// <summary>
        /// filterIncomplete is passed on as completedOnly, so true keeps only DONE tests. Example:
        /// two matching tests created at times 1 and 2 sort to [1, 2], and the one from time 2 is
        /// returned. With no match the result is null.
        /// </summary>
        public PerftestResponse GetLatestTest(ICollection<PerftestResponse> tests, string type, bool filterIncomplete)
        {
            // select type
            var filteredTests = FilterPerfTests(tests, type, filterIncomplete) as List<PerftestResponse>;

            // sort
            var sortedTests = SortPerfTestsByLatest(filteredTests) as List<PerftestResponse>;

            // check if empty
            if (sortedTests.Count == 0)
            {
                return null;
            }

            return sortedTests[sortedTests.Count - 1];
        }

        public double GetSpeed(PerftestResponse test)
        {
            if (test == null)
            {
                return 0;
            }
    
            // Duration only has to be present; the speed itself is computed from Result alone.
            if (!test.Duration.HasValue || !test.Result.HasValue) 
            {
                return 0;
            }

            // The d suffix makes this a double division. Example: a Result of 250000 gives 2.0,
            // and 100000 gives 0.8 rather than 0.
            return test.Result.Value / 125000d;
        }
        /// <summary>
        /// Only resultType "all" is handled; any other value returns 0. The result is the larger of
        /// the highest upload Result and the highest download Result, each divided by 125000, and
        /// latency tests are ignored. Example: an upload peak of 250000 and a download peak of
        /// 500000 give 4.0. Input with no upload or download tests gives 0.
        /// </summary>
        internal double GetMaxSpeedTestResult(Collection<PerftestResponse> data, string resultType, bool completedOnly)
        {
            double returnVal = 0;
            if (resultType == "all")
            {
                #region All
                // Filter by Upload 
                var uploadTests = data
                .Where(x => x.Type.Equals(PerftestType.UPLOAD))
                .Select(x => x)
                .ToList();

                // Filter by Download 
                var downloadTests = data
                .Where(x => x.Type.Equals(PerftestType.DOWNLOAD))
                .Select(x => x)
                .ToList();

                // Filter by done
                var uploadTestsComplete = uploadTests
                .Where(x => x.Status.Equals(PerftestStatus.DONE))
                .Select(x => x)
                .ToList();

                // Filter by done
                var downloadTestsComplete = downloadTests
                .Where(x => x.Status.Equals(PerftestStatus.DONE))
                .Select(x => x)
                .ToList();

                double maxUpload = 0.0d;
                double maxDownload = 0.0d;

                if (completedOnly)
                {
                    if (uploadTestsComplete.Count > 0)
                    {
                        // Max over nullable results skips null entries, so the peak comes from the
                        // tests that have a Result.
                        maxUpload = uploadTestsComplete.Max(x => x.Result).Value / (double)125000;
                    }

                    if (downloadTestsComplete.Count > 0) 
                    {
                        maxDownload = downloadTestsComplete.Max(x => x.Result).Value / (double)125000;
                    }

                    // Both maxima start at 0.0, so a direction with no completed tests adds 0 and
                    // the other direction decides the value.
                    returnVal = Math.Max(maxUpload, maxDownload);
                }
                else
                { 
                    // Counts tests whatever their status, so unfinished runs can set the maximum. Runs
                    // with no result yet count as 0.
                    if (uploadTests.Count > 0)
                    {
                        maxUpload = (uploadTests.Max(x => x.Result) ?? 0) / (double)125000;
                    }

                    if (downloadTests.Count > 0) 
                    {
                        maxDownload = (downloadTests.Max(x => x.Result) ?? 0) / (double)125000;
                    }

                    returnVal = Math.Max(maxUpload, maxDownload);
                }
                #endregion
            }

        return returnVal;
        }
}

/// <summary>
/// Sorts tests by CreationTime, earliest first, and equal times compare as 0. Both arguments are
/// dereferenced, so the list being sorted must hold no null elements.
/// </summary>
public class PerfTestOldestFirstComparer : IComparer<PerftestResponse>
{
    public int Compare(PerftestResponse x, PerftestResponse y)
    {
        if (x.CreationTime == y.CreationTime)
        {
            return 0;
        }
        if (x.CreationTime < y.CreationTime)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }
}
}
