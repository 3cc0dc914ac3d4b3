// A caller of PrileVan.Common.Base: builds the container through the library's own registration
// (with the stand-ins for the hosts), puts a little data in, calls a few managers and prints what came back.
using Autofac;
using PrileVan.Common.Base.Models.Dtos.PurRetDeadline;
using PrileVan.Common.Base.Models.Entitys.PurRetDeadline;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.Stubs;

var container = CallerHost.Build(CallerHost.Configuration());
using var scope = container.BeginLifetimeScope();

var key = "example_school_calendar";
scope.Resolve<IRepository>().ExecuteSqlRaw(
    "DELETE FROM tb_sys_config_param WHERE config_key=@key; INSERT INTO tb_sys_config_param(config_key,config_value) VALUES(@key,@value)",
    new { key, value = "{\"spring_start_date\":\"02-20\",\"spring_exam_date\":\"07-01\",\"autumn_start_date\":\"09-01\",\"autumn_exam_date\":\"01-10\"}" });

var configManager = scope.Resolve<IConfigManager>();
Console.WriteLine($"GetConfigValue(\"{key}\") = {configManager.GetConfigValue(key)}");

var calendar = configManager.GetConfigValue(key, new ReturnDeadLineSkuConfigTimeDto());
var category = new PurRetDeadlineCatg { catg_name = "教辅", time_point_type = "考试日", interval_type = "之后", interval_days = 15 };
var today = DateOnly.FromDateTime(DateTime.Today);
var deadline = scope.Resolve<IBizRuleManager>().GetDeadlinePurRetAutoHandleDate(calendar, category, todayDate: today);
Console.WriteLine($"GetDeadlinePurRetAutoHandleDate(考试日 + 15 天, today {today:yyyy-MM-dd}) = {deadline:yyyy-MM-dd}");
