// Stand-in for the NDatabase object database (not served by the NuGet registry here): only the
// members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NDatabase.Api
{
    public interface IOdb : IDisposable
    {
        /// <summary>
        /// Every stored object of type T, as new objects that this open tracks.
        /// </summary>
        IEnumerable<T> QueryAndExecute<T>() where T : class;

        IQueryable<T> AsQueryable<T>() where T : class;

        /// <summary>
        /// Updates an object read or stored in this open; adds any other object.
        /// </summary>
        void Store<T>(T plainObject) where T : class;

        /// <summary>
        /// Removes an object read or stored in this open.
        /// </summary>
        void Delete<T>(T plainObject) where T : class;
    }
}
