/*
 * A video encoder that carries the ConverterProgressItem it was created for; only this class or a
 * subclass can replace it.
 */
using System;
using System.Security.AccessControl;

namespace MovieStudio.Convert.Classes
{
    public class ConverterVideoEncoder : MovieStudio.Interop.Video.VideoEncoder
    {
        public ConverterProgressItem Item
        {
            get;
            protected set;
        }

        public ConverterVideoEncoder(ConverterProgressItem item)
        {
            Item = item;
        }
    }
}
