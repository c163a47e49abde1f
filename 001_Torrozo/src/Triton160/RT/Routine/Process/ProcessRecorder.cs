/*
 * Writes recipe run history to the database by building SQL text with String.Format and passing
 * each statement, updates included, to DB.Insert. BeginNewProcess inserts the RecipeRunHistory row
 * keyed by the run GUID. The status, name and end-time updates then target that row by the same
 * GUID, so they change nothing if the row was never inserted. AddRecord appends per-run entries to
 * SusceptorData and stores the run GUID in its SusceptorId column.
 */
using System;
using Torrozo.Core.RT.Job;
using Torrozo.Core.RT.DBCore;

using Torrozo.Triton160.RT;
using Torrozo.Core.Equipment.SusceptorDefine;
using Torrozo.Common.Util;
using Torrozo.Platform;
using Torrozo.Core.RT.Device;

namespace Torrozo.Triton160.RT.Routine.Process
{
    public class ProcessRecorder
    {
        public ProcessRecorder() { }

        /// <summary>
        /// 新的进程开始
        /// </summary>
        /// <param name="job">job 信息</param>
        public void BeginNewProcess(JobInfo job)
        {
            // Columns map by position: the running name goes to UserDefinedId, the base name to
            // RecipeName, the job result to SusceptorStatus and the lot id to SusceptorId. String
            // fields pass through Escape, while the GUID and the result are formatted as they are.
            string sql = string.Format("INSERT INTO \"RecipeRunHistory\"" +
                                    "(\"RecipeRunGuid\", \"UserDefinedId\", \"ProcessIn\", \"ProcessBeginTime\", \"Description\", \"RecipeName\", \"SusceptorStatus\" , \"SusceptorId\" )" +
                                    "VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}');",
                                    job.RecipeRunId,
                                    Escape(job.RecipeRunningName),
                                    Escape(job.ProcessModuleName),
                                    job.ProcessStartTime.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                                    Escape(job.Description),
                                    Escape(job.RecipeBaseName),
                                    job.JobResult,
                                    Escape(job.LotId));
            DB.Insert(sql);
        }

        /// <summary>
        /// 改变进程的状态
        /// </summary>
        /// <param name="recipeRunGuid"></param>
        /// <param name="newStatus"></param>
        public void UpdateProcessStatus(Guid recipeRunGuid, Torrozo.Core.RT.Job.JobStatus newStatus)
        {
            // newStatus is written to SusceptorStatus, the same column that BeginNewProcess fills
            // with the job result.
            string sql = String.Format("UPDATE \"RecipeRunHistory\" SET \"SusceptorStatus\"='{0}' WHERE \"RecipeRunGuid\"='{1}';",
                                        newStatus,
                                        recipeRunGuid);
            DB.Insert(sql);

        }

        public void UpdateProcessRecipeName(Guid recipeRunGuid, string newRecipeName)
        {
            // The new name replaces UserDefinedId, the column that BeginNewProcess fills with the
            // running name; RecipeName is left unchanged.
            string sql = String.Format("UPDATE \"RecipeRunHistory\" SET \"UserDefinedId\"='{0}' WHERE \"RecipeRunGuid\"='{1}';",
                                        Escape(newRecipeName),
                                        recipeRunGuid);
            DB.Insert(sql);

        }
        /// <summary>
        /// 结束记录进程信息
        /// </summary>
        /// <param name="recipeRunGuid">recipeRunGuid 也就是进程Guid</param>
        /// <param name="status">进程状态</param>
        public void EndRecipeProcess(Guid recipeRunGuid, SusceptorStatus status)
        {
            // The end time comes from the local clock at the moment of this call, in the same
            // format as the begin time. The status is written as its ToString text.
            string sql = String.Format("UPDATE \"RecipeRunHistory\" SET \"ProcessEndTime\"='{0}', \"SusceptorStatus\"='{1}' WHERE \"RecipeRunGuid\"='{2}';",
                                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),                                        
                                        status,
                                        recipeRunGuid);
            DB.Insert(sql);
        }

        public void AddRecord(Guid recipeRunGuid, Torrozo.Platform.CarrierDataType itemType, string itemData, string description)
        {
            string sql = String.Format("INSERT INTO \"SusceptorData\"(\"Time\", \"SusceptorId\", \"ItemType\", \"ItemData\", \"ItemRemark\") " +
                                        "VALUES ('{0}','{1}','{2}','{3}','{4}');",
                                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                                        recipeRunGuid,
                                        itemType,
                                        Escape(itemData),
                                        Escape(description));
            DB.Insert(sql);
        }

        /// <summary>
        /// Null becomes an empty string and each single quote is doubled, so the quote is read as
        /// part of the SQL literal; for example, a'b becomes a''b.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }
    }
}
