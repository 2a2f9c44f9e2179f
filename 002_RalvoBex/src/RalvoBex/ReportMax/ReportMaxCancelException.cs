/*
 * Exception type that adds no members of its own to Exception.
 */
using System;

namespace RalvoBex.ReportMax
{
    public class ReportMaxCancelException : Exception
    {
    }
}
