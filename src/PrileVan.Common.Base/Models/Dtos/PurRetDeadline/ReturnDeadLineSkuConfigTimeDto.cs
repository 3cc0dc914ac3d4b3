namespace PrileVan.Common.Base.Models.Dtos.PurRetDeadline
{
    /// <summary>
    /// All four dates are strings, so parsing and format checks happen wherever they are read.
    /// </summary>
    public class ReturnDeadLineSkuConfigTimeDto
    {
        /// <summary>
        /// 春季开课日期
        /// </summary>
        public string spring_start_date { get; set; }
        /// <summary>
        /// 考试日期
        /// </summary>
        public string spring_exam_date { get; set; }
        /// <summary>
        /// 秋季开课日期
        /// </summary>
        public string autumn_start_date { get; set; }
        /// <summary>
        /// 考试日期
        /// </summary>
        public string autumn_exam_date { get; set; }
    }
}
