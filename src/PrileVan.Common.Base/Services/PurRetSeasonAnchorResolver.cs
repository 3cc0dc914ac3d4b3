/*
 * Turns MM-dd season settings into concrete anchor dates: the start and exam day of a school
 * season and of the opposite season. The season comes either from a date, by placing it between
 * the spring and autumn start dates, or from a SKU's school year and term or its name. Every
 * anchor builder reparses its config string, so bad config throws PrileVanException whenever
 * anchors are built. The autumn exam always falls in the year after the autumn season's year.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using PrileVan.Common.Base.Models.Dtos.PurRetDeadline;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;

namespace PrileVan.Common.Base.Services;

/// <summary>
/// 校历解析：按「考试后第一天」为界，判定送货日属于春季/秋季学季，并解析该 SKU 对应的五个锚点日期。
///
/// 锚点含义：
/// - SpringStart(year) = year-秋执行的「开学日按钮」日期
/// - SpringExam (year) = year-考试后第一天（秋执行）
/// - AutumnStart(year) = year-秋开学
/// - AutumnExam (year) = (year+1)-考试后第一天（春执行）
///
/// 归学季：today ∈ [SpringStart(A), AutumnStart(A))       → 春执行（学季年 A）
///          today ∈ [AutumnStart(A), SpringStart(A+1))    → 秋执行（学季年 A）
///          today < SpringStart(B)                        → 秋执行（学季年 B-1）
/// </summary>
internal static class PurRetSeasonAnchorResolver
{
    /// <summary>
    /// Suffix that marks a spring SKU name; any other name matched by SkuNameRegex is treated as
    /// autumn.
    /// </summary>
    private const string SKU_NAME_SPRING = "春";

    /// <summary>
    /// 解析 MM-dd 字符串，返回 月(1-12) 和 日。格式错误或非法日历日时抛 PrileVanException。
    /// </summary>
    internal static (int Month, int Day) ParseMonthDay(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            throw new PrileVanException("校历月日配置为空。", EnumStateCode.InternalServerError);
        }

        var parts = s.Trim().Split('-');
        if (parts.Length != 2)
        {
            throw new PrileVanException($"校历月日格式应为 MM-dd，当前: \"{s}\"", EnumStateCode.InternalServerError);
        }

        // NumberStyles.None rejects signs, spaces and separators, so only plain digits pass.
        if (!int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var month)
            || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var day))
        {
            throw new PrileVanException($"校历月日无法解析: \"{s}\"", EnumStateCode.InternalServerError);
        }

        try
        {
            // Checked against leap year 2000, so any month and day that exist in a leap year pass,
            // while an out-of-range month or day throws here.
            _ = new DateOnly(2000, month, day);
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new PrileVanException($"校历月日无效（非法日历日）: \"{s}\"", EnumStateCode.InternalServerError);
        }

        return (month, day);
    }

    private static DateOnly SpringStart(ReturnDeadLineSkuConfigTimeDto config, int year)
    {
        var (m, d) = ParseMonthDay(config.spring_start_date);
        return new DateOnly(year, m, d);
    }

    private static DateOnly AutumnStart(ReturnDeadLineSkuConfigTimeDto config, int year)
    {
        var (m, d) = ParseMonthDay(config.autumn_start_date);
        return new DateOnly(year, m, d);
    }

    private static DateOnly SpringExam(ReturnDeadLineSkuConfigTimeDto config, int year)
    {
        var (m, d) = ParseMonthDay(config.spring_exam_date);
        return new DateOnly(year, m, d);
    }

    /// <summary>
    /// Example: autumn season Y with exam 01-15 gives (Y+1)-01-15.
    /// </summary>
    private static DateOnly AutumnExam(ReturnDeadLineSkuConfigTimeDto config, int autumnSeasonYear)
    {
        // 春执行学季年 A ，对应自然年 A+1 的考试
        var (m, d) = ParseMonthDay(config.autumn_exam_date);
        return new DateOnly(autumnSeasonYear + 1, m, d);
    }

    /// <summary>
    /// 判定当前日期所属学季 (isSpring, seasonYear)。
    /// </summary>
    internal static (bool IsSpring, int SeasonYear) ResolveSeason(DateOnly today, ReturnDeadLineSkuConfigTimeDto config)
    {
        var thisYear = today.Year;
        var thisSpringStart = SpringStart(config, thisYear);
        var thisAutumnStart = AutumnStart(config, thisYear);

        // Example with spring start 02-20 and autumn start 09-01: Y-05-01 is spring Y, Y-10-10 is
        // autumn Y, and Y-01-10 falls before spring start, so it belongs to autumn Y-1.
        if (today >= thisSpringStart && today < thisAutumnStart)
        {
            return (true, thisYear);
        }

        var nextSpringStart = SpringStart(config, thisYear + 1);
        if (today >= thisAutumnStart && today < nextSpringStart)
        {
            return (false, thisYear);
        }

        if (today < thisSpringStart)
        {
            return (false, thisYear - 1);
        }

        // 逻辑上不会走到：today 已检查 < thisYear+1 的 SpringStart，应属于上述三段之一
        throw new PrileVanException($"学季无法解析（请检查开学月日配置是否合理）: {today:yyyy-MM-dd}", EnumStateCode.InternalServerError);
    }

    /// <summary>
    /// 根据给定日期推导本日期所属学季，再解析两条学季的完整锚点集合。
    /// 返回 (S, E, NextS, NextE)，命名与业务术语对齐，避免与 ResolveSeason 内部变量混淆。
    /// </summary>
    internal static (DateOnly SeasonStart, DateOnly Exam, DateOnly OppositeSeasonStart, DateOnly OppositeExam) ResolveAnchors(
        DateOnly today,
        ReturnDeadLineSkuConfigTimeDto config)
    {
        var (isSpring, seasonYear) = ResolveSeason(today, config);

        // Spring season Y pairs with autumn Y, and autumn season Y pairs with spring Y+1, so the
        // opposite season's anchors come after the season's own start.
        if (isSpring)
        {
            return (SpringStart(config, seasonYear), SpringExam(config, seasonYear),
                    AutumnStart(config, seasonYear), AutumnExam(config, seasonYear));
        }

        return (AutumnStart(config, seasonYear), AutumnExam(config, seasonYear),
                SpringStart(config, seasonYear + 1), SpringExam(config, seasonYear + 1));
    }

    /// <summary>
    /// The whole trimmed name must be exactly two digits followed by the spring or autumn
    /// character.
    /// </summary>
    private static readonly Regex SkuNameRegex = new(@"^(\d{2})[春秋]$", RegexOptions.Compiled);

    /// <summary>
    /// 按采购计划 SKU 解析学季 (isSpring, seasonYear)，优先级：school_term → sku_name。
    /// 业务上以学年/学期为准，不依赖送货日重算。
    /// </summary>
    internal static (bool IsSpring, int SeasonYear)? TryResolveSeasonFromSkuInfo(PurRetDeadlineSkuInfoDto? skuInfo)
    {
        if (skuInfo == null) return null;

        // school_year is read as two years joined by a hyphen. Term 1 maps to autumn of the first
        // year and term 2 to spring of the second, for example 2024-2025 with term 2 gives spring
        // 2025. Any other term or an unparsable year falls through to sku_name.
        if (!string.IsNullOrWhiteSpace(skuInfo.school_year) && skuInfo.school_term.HasValue)
        {
            var parts = skuInfo.school_year.Trim().Split('-');
            if (parts.Length == 2
                && int.TryParse(parts[0], out var startYear)
                && int.TryParse(parts[1], out var endYear))
            {
                if (skuInfo.school_term.Value == 1) return (false, startYear);  // school_term=1 → 秋执行
                if (skuInfo.school_term.Value == 2) return (true,  endYear);  // school_term=2 → 春执行
            }
        }

        if (!string.IsNullOrWhiteSpace(skuInfo.sku_name))
        {
            var m = SkuNameRegex.Match(skuInfo.sku_name.Trim());
            if (m.Success && int.TryParse(m.Groups[1].Value, out var yy))
            {
                // The two-digit year is read as 20yy, so 25 followed by the spring character gives
                // spring 2025.
                var seasonYear = 2000 + yy;
                var isSpring = skuInfo.sku_name.Trim().EndsWith(SKU_NAME_SPRING);
                return (isSpring, seasonYear);
            }
        }

        return null;
    }

    /// <summary>
    /// 按已解析的学季推导两套锚点（当“当前学季”or“对照学季”等换算场景下复用）。
    /// </summary>
    internal static (DateOnly SeasonStart, DateOnly Exam, DateOnly OppositeSeasonStart, DateOnly OppositeExam) ResolveAnchors(
        bool isSpring,
        int seasonYear,
        ReturnDeadLineSkuConfigTimeDto config)
    {
        // Same mapping as the date-based overload, with the season given directly instead of
        // derived from a date.
        if (isSpring)
        {
            return (SpringStart(config, seasonYear), SpringExam(config, seasonYear),
                    AutumnStart(config, seasonYear), AutumnExam(config, seasonYear));
        }

        return (AutumnStart(config, seasonYear), AutumnExam(config, seasonYear),
                SpringStart(config, seasonYear + 1), SpringExam(config, seasonYear + 1));
    }
}
