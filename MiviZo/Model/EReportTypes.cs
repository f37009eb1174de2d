/*
 * Enumerates six report types, from free through year.
 */
namespace MiviZo.Model
{
    public enum EReportTypes { free, hour, day, month, quad, year }
}
