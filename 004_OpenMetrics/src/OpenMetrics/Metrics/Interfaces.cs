/*
 * Lists the metric event kinds, whose Int32 values follow declaration order from CreateComponent
 * at 0 to ThreadInfo at 17. It also declares contracts for supplying tags, formatting strings and
 * transforming a HealthReport.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System;
using System.Collections.Generic;

namespace Diagnostic.DataCollectors
{
    public enum MetricEvent : System.Int32
    {
        /// <summary>
        /// Inserting or reordering members here shifts the numeric value of every member after
        /// them.
        /// </summary>
        CreateComponent, AddActionFromMenu, RecordAction, OpenTool, BrowserToolClick, OpenBlock, OpenProject,
        DebugProject, SelectActionOption, OpenSettingsPage, KeepAlive, OpenTaskSettings, StartDebugProject,
        ExecuteAction, HardwareInfo, DeviceInfo, HealthCheck, ThreadInfo
    }
}

internal interface IMetricTagProvider
{
    IReadOnlyDictionary<string, string> GetTags();
}

internal interface IStringFormatter
{
    string Format(string value);
}

internal interface IHealthReportProcessor
{
    HealthReport Process(HealthReport report);
}
