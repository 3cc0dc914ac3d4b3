/*
 * Runs a job body inside its own Autofac lifetime scope and records one JobLog row for each run.
 * The job's name comes from tb_sys_job, matched on the full type name of the runtime subclass. On
 * success the row is stored with status 1. On failure it is stored with status 99 and the
 * exception messages, and the exception is then rethrown to an outer handler that only logs it, so
 * callers never see a job failure.
 */
using System;

using System.Threading.Tasks;
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Core.Dependency;
using Microsoft.Extensions.Logging;
using Autofac;
using PrileVan.EntityFrameworkCore.Repositories;

namespace PrileVan.Common.Base.Job
{
    public class BaseJob
    {
        /// <summary>
        /// Builds an unsaved log entry. If no tb_sys_job row matches, sys_job_id stays null and
        /// content falls back to the class's full name.
        /// </summary>
        private JobLog GetJobLog(IRepository<JobLog, long> jobLogRepository)
        {
            var log = new JobLog { created_date = DateTime.Now };

            //取出Job 配置菜单记录
            var name = this.GetType().FullName;

            // The anonymous object with id = 0L and name = "" only sets the shape and types the
            // row is read into.
            var job = jobLogRepository.SqlFirstOrDefaultAnonymousType("SELECT id,name FROM tb_sys_job WHERE class_full_name=@class_full_name", new
            {
                id = 0L,
                name = ""
            }, new
            {
                class_full_name = name
            });
            log.sys_job_id = job?.id;
            log.content = job?.name ?? name ?? "";
            return log;
        }

        public void RunInLifeTimeScope(Action<ILifetimeScope> execInScope)
        {
            // The repository and every service the job resolves share this scope and are disposed
            // when it ends.
            using (var scope = IocManager.Container.BeginLifetimeScope())
            {


                var logger = scope.Resolve<ILogger<BaseJob>>();
                try
                {
                    var jobLogRepository = scope.Resolve<IRepository<JobLog, long>>();
                    var startJobLog = GetJobLog(jobLogRepository);
                    // Keeps the bare name because a failed Insert after the success suffix was
                    // added still lands in the catch, which rebuilds the text from this value.
                    var taskName = startJobLog.content;
                    try
                    {
                        logger.LogInformation($"{startJobLog.content} - 开始执行...");
                        execInScope(scope);

                        startJobLog.content += " - 已成功执行";
                        startJobLog.execute_status = 1;
                        logger.LogInformation(startJobLog.content);
                        jobLogRepository.Insert(startJobLog, true);
                    }
                    catch (Exception e)
                    {
                        // The two messages are joined with no separator: name "Sync" with messages
                        // "A" and "B" gives "Sync - 执行出错:AB".
                        startJobLog.content = taskName + " - 执行出错:" + e.Message + e.InnerException?.Message;
                        startJobLog.execute_status = 99;
                        jobLogRepository.Insert(startJobLog, true);
                        // Rethrows so the outer catch logs it. The outer catch also handles
                        // failures to resolve services or read tb_sys_job, and those leave no log
                        // row.
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "执行Job出错");
                }
            }
        }

        /// <summary>
        /// Same steps as RunInLifeTimeScope, awaiting the body and the insert, so the scope is
        /// disposed only after both finish.
        /// </summary>
        public async Task RunInLifeTimeScopeAsync(Func<ILifetimeScope, Task> execInScope)
        {
            using (var scope = IocManager.Container.BeginLifetimeScope())
            {
                var logger = scope.Resolve<ILogger<BaseJob>>();
                try
                {
                    var jobLogRepository = scope.Resolve<IRepository<JobLog, long>>();
                    var jobLog = GetJobLog(jobLogRepository);
                    var taskName = jobLog.content;
                    try
                    {
                        logger.LogInformation($"{jobLog.content} - 开始执行...");
                        await execInScope(scope);

                        jobLog.content += " - 已成功执行";
                        jobLog.execute_status = 1;
                        logger.LogInformation(jobLog.content);
                        await jobLogRepository.InsertAsync(jobLog, true);
                    }
                    catch (Exception e)
                    {
                        jobLog.content = taskName + " - 执行出错:" + e.Message + e.InnerException?.Message;
                        jobLog.execute_status = 99;
                        await jobLogRepository.InsertAsync(jobLog, true);
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "执行Job出错");
                }
            }
        }
    }
}
