/*
 * Works out the date on which a deadline-return item is handled automatically. The public method
 * supplies today when no date is given and hands off to the private worker. The worker first
 * checks the four season settings and gets four anchor dates from PurRetSeasonAnchorResolver. The
 * anchors come from skuInfo's school term or SKU name when these resolve, otherwise from the
 * reference date. It then picks one anchor by time_point_type, shifts it by interval_days,
 * optionally snaps it to a configured month and day, and finally raises it to at least today.
 */
using PrileVan.Common.Base.Models.Dtos.PurRetDeadline;
using PrileVan.Common.Base.Models.Entitys.PurRetDeadline;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;
using Microsoft.Extensions.Logging;

namespace PrileVan.Common.Base.Services.Implement;

public class BizRuleManager : IBizRuleManager, IDependency
{
    /// <summary>
    /// These four values are the time_point_type cases matched by the switch below; any other value
    /// throws.
    /// </summary>
    private const string TIME_POINT_START = "开学日"; // 秋执行=开学日按钮，春执行=考试后第一天
    private const string TIME_POINT_EXAM = "考试日"; // 秋执行=考试后第一天，春执行=开学日按钮
    private const string TIME_POINT_FIRST_ARRIVAL = "首次到货日"; // SKU首次到货日
    private const string TIME_POINT_UNLIMITED = "无限期";    // 无限期

    /// <summary>
    /// interval_type value that makes ApplyTimeInterval subtract interval_days; any other
    /// interval_type adds them.
    /// </summary>
    private const string TIME_POINT_INTERVAL_TYPE_BEFORE = "之前"; // 之前

    private readonly IConfigManager configManager;
    private readonly IRepository _repository;
    private readonly ILogger<BizRuleManager> _logger;
    public BizRuleManager(IConfigManager configManager, IRepository repository, ILogger<BizRuleManager> logger)
    {
        this.configManager = configManager;
        _repository = repository;
        _logger = logger;
    }

    private DateOnly? InternalGetDeadlinePurRetAutoHandleDate(DateOnly assignTodayDate, ReturnDeadLineSkuConfigTimeDto config, PurRetDeadlineCatg deadLineCatgItem,
        DateTime? skuFirstTime, PurRetDeadlineSkuInfoDto? skuInfo = null)
    {
        // All four MM-dd settings must be present because ResolveAnchors parses all four whichever
        // season it resolves.
        if (string.IsNullOrWhiteSpace(config.spring_start_date)
            || string.IsNullOrWhiteSpace(config.spring_exam_date)
            || string.IsNullOrWhiteSpace(config.autumn_start_date)
            || string.IsNullOrWhiteSpace(config.autumn_exam_date))
        {
            throw new PrileVanException("限期退货处理关键时间点配置为空", EnumStateCode.InternalServerError);
        }

        // 优先按采购计划 skuInfo（school_term → sku_name）解析学季；回退按当前年份日期推导。
        var resolvedSeason = skuInfo is null ? null : PurRetSeasonAnchorResolver.TryResolveSeasonFromSkuInfo(skuInfo);
        // S and E are the start and exam of the resolved season; NextS and NextE are those of the
        // opposite season. Example with spring 02-20 and 07-01, autumn 09-01 and 01-15: a
        // reference date of Y-10-10 is autumn season Y, giving S = Y-09-01, E = (Y+1)-01-15, NextS
        // = (Y+1)-02-20 and NextE = (Y+1)-07-01.
        var (S, E, NextS, NextE) = resolvedSeason is null
            ? PurRetSeasonAnchorResolver.ResolveAnchors(assignTodayDate, config)
            : PurRetSeasonAnchorResolver.ResolveAnchors(resolvedSeason.Value.IsSpring, resolvedSeason.Value.SeasonYear, config);

        // Shifts a date by interval_days, backwards when interval_type is the before value. With
        // no interval_days the date is returned unchanged. Example: 7 days before Y-09-01 gives
        // Y-08-25.
        DateOnly ApplyTimeInterval(DateOnly date)
        {
            if (!deadLineCatgItem.interval_days.HasValue) return date;
            var offset = deadLineCatgItem.interval_type == TIME_POINT_INTERVAL_TYPE_BEFORE
                             ? -deadLineCatgItem.interval_days.Value
                             : deadLineCatgItem.interval_days.Value;
            return date.AddDays(offset);
        }

        DateOnly calculatedDate;
        switch (deadLineCatgItem.time_point_type)
        {
            // With the before interval, the opposite season's start is always used. Otherwise the
            // season's own start is used only when skuInfo fixed the season.
            case TIME_POINT_START:
                // 秋执行：开学日按钮 = 秋开学 = NextS；春执行：开学日按钮 = 春开学 = S
                if (deadLineCatgItem.interval_type.Equals(TIME_POINT_INTERVAL_TYPE_BEFORE))
                {
                    calculatedDate = ApplyTimeInterval(NextS);
                }
                else
                {
                    calculatedDate = resolvedSeason.HasValue ? ApplyTimeInterval(S) : ApplyTimeInterval(NextS);
                }
                break;
            // Using the anchors from the example above, Y-10-10 is before E so E is used; a
            // reference date on or after E takes NextE instead.
            case TIME_POINT_EXAM:
                // 有 skuInfo 时按实际学季返回其考试日；无则按送货日划段（春执行考试=E，秋执行考试=NextE）
                calculatedDate = resolvedSeason.HasValue
                    ? ApplyTimeInterval(E)
                    : (assignTodayDate < E ? ApplyTimeInterval(E) : ApplyTimeInterval(NextE));
                break;
            case TIME_POINT_FIRST_ARRIVAL:
                // Only this case needs skuFirstTime, and its time of day is dropped.
                if (!skuFirstTime.HasValue)
                {
                    throw new PrileVanException("未指定SKU首次到货日", EnumStateCode.InternalServerError);
                }
                calculatedDate = ApplyTimeInterval(DateOnly.FromDateTime(skuFirstTime.Value));
                break;
            case TIME_POINT_UNLIMITED:
                // Unlimited maps to 9999-12-31, takes no interval and is excluded from the
                // month/day snap below.
                calculatedDate = DateOnly.FromDateTime(DateTime.MaxValue);
                break;
            default:
                throw new PrileVanException("未知的限期退货处理关键时间点类型", EnumStateCode.InternalServerError);
        }

        // When a month and a day are both configured, the result is replaced by that month/day in
        // the computed date's year, or in the next year if the computed date is past it. It moves
        // one more year if it lands before the reference date. Example with 03-31 configured:
        // computed Y-05-01 becomes (Y+1)-03-31, and computed Y-01-08 becomes Y-03-31.
        if (deadLineCatgItem.time_point_type != TIME_POINT_UNLIMITED && !string.IsNullOrEmpty(deadLineCatgItem.deadline_month) && !string.IsNullOrEmpty(deadLineCatgItem.deadline_day))
        {
            var configuredDeadline = GetValidDeadLineDate(calculatedDate.Year, deadLineCatgItem);

            if (calculatedDate > configuredDeadline)
                calculatedDate = configuredDeadline.AddYears(1);
            else
                calculatedDate = configuredDeadline;
            
            if (calculatedDate < assignTodayDate)
                calculatedDate = calculatedDate.AddYears(1);
        }

        // 限期不能小于当天
        var today = DateOnly.FromDateTime(DateTime.Today);
        // The floor uses the system date, not the todayDate argument, so a result based on an
        // earlier todayDate can still be raised to today.
        if (calculatedDate < today)
        {
            calculatedDate = today;
        }
        return calculatedDate;
    }

    /// <summary>
    /// Builds the date from deadline_month and deadline_day after trimming their trailing month or
    /// day suffix characters. Non-numeric text or an impossible calendar date is logged and
    /// rethrown as PrileVanException carrying the offending values.
    /// </summary>
    private DateOnly GetValidDeadLineDate(int year, PurRetDeadlineCatg deadlineCatg)
    {
        try
        {
            return new DateOnly(year,
                Convert.ToInt32(deadlineCatg.deadline_month.TrimEnd('月')),
                Convert.ToInt32(deadlineCatg.deadline_day.TrimEnd('日'))
            );
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetValidDeadLineDate));
            throw new PrileVanException($"无效的限期退货日期配置:{year}-{deadlineCatg.deadline_month}-{deadlineCatg.deadline_day}",
                EnumStateCode.InternalServerError);
        }
    }

    /// <summary>
    /// 获取限期退货处理日期
    /// </summary>
    /// <param name="config"></param>
    /// <param name="deadLineCatgItem"></param>
    /// <param name="skuFirstTime">SKU首次到货日期（时间点类型为首次到货日时使用）</param>
    /// <param name="todayDate"></param>
    /// <returns></returns>
    public DateOnly? GetDeadlinePurRetAutoHandleDate(ReturnDeadLineSkuConfigTimeDto config,
        PurRetDeadlineCatg deadLineCatgItem, DateTime? skuFirstTime = null, DateOnly? todayDate = null, PurRetDeadlineSkuInfoDto? skuInfo = null)
    {
        // A null todayDate means the system date, which then drives season resolution and the
        // month/day snap.
        return InternalGetDeadlinePurRetAutoHandleDate(todayDate ?? DateOnly.FromDateTime(DateTime.Today), config, deadLineCatgItem, skuFirstTime, skuInfo);
    }
}
