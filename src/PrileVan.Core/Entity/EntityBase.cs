/*
 * Base for mapped entities: the long id is their primary key.
 */
using System.ComponentModel.DataAnnotations;

namespace PrileVan.Core.Entity
{
    /// <summary>
    /// 实体基类：自增主键 id
    /// </summary>
    public abstract class EntityBase
    {
        [Key]
        public long id { get; set; }
    }
}
