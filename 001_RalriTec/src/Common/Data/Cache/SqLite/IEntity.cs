/*
 * Marker interface restricting which types the SQLite repositories accept.
 */
namespace RalriTec.Common.Data.Cache.SqLite;

public interface IEntity
{
}
