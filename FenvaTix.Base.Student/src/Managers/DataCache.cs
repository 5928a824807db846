/*
 * Abstract async key-value cache reached through a static Instance; RequestHelper stores session
 * data and server responses through it before they are reloaded.
 */
using System.Threading.Tasks;
using FenvaTix.Base.Student.Util;

namespace FenvaTix.Base.Student.Managers
{
	public abstract class DataCache
	{
		public static DataCache Instance;

		public abstract Task Store(DataCacheKey dataCacheKey, object response);

		public abstract Task<T> Load<T>(DataCacheKey dataCacheKey);
		
		public abstract Task<bool> Clear(DataCacheKey dataCacheKey);
		
		public abstract Task<bool> ClearAll();
	}
}
