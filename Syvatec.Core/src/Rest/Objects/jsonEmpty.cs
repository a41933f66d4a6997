/*
 * A REST data object serialized as "empty" that has nothing to release; asking it for an array or
 * a value throws NotImplementedException.
 */
using System;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
	[Newtonsoft.Json.JsonObject("empty")]
	public class jsonEmpty : IRestData
	{
		public void Dispose()
		{}
        public T[] ToArray<T>()
        {
            throw new NotImplementedException();
        }

        public T ToValue<T>()
        {
            throw new NotImplementedException();
        }
    }
}
