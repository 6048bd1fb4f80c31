/*
 * Lists camera numbers removed and added; unlike the other changesets it has no list of changed
 * entries. Both lists start empty.
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class CameraStatesChanges
    {
        public CameraStatesChanges()
        {
            RemovedCameraNumbers = new List<int>();
            NewCameraNumbers = new List<int>();
        }

        public List<int> RemovedCameraNumbers { get; set; }
        public List<int> NewCameraNumbers { get; set; }
    }
}
