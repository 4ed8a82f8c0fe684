/*
 * Event arguments that carry the name of a file whose loading is being requested.
 */
using System;

namespace BrakeTest.ApplicationResources
{
    class RequestFileLoadArgs : EventArgs
    {
        public readonly string FileName;

        public RequestFileLoadArgs(string FileName)
        {
            this.FileName = FileName;
        }
    }
}
