/*
 * Holds one payroll time card entry, with employee, in and out times, activity, department, batch,
 * and optional starting and ending odometer readings.
 */
using System;
using DG.DB;
using DG.Utils;
using DG.Environment;

namespace DG.EA.BL
{
    public class CoPRTimeCard
    {
        public int TimeCardID { get; set; }
        public int EmployeeID { get; set; }
        public DateTime TimeIn { get; set; }
        public DateTime TimeOut { get; set; }
        public int ActivityCodeID { get; set; }
        public int DepartmentID { get; set; }
        public string Batch { get; set; }
        public double? BeginingOdometer;
        public double? EndingOdometer;
    }
}
