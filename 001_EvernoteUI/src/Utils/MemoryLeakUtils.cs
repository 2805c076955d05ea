using System;

namespace Evernote.UI.Utils
{
    public static class MemoryLeakUtils
    {
        /// <summary>
        /// Returns a byte array of the Megabyte size specified
        /// </summary>
        public static byte[] GetByteArray(int sizeInMegs)
        {
            // Sizes below 1 MB return null. Large sizes overflow int arithmetic: 2048 MB wraps to
            // a negative size.
            if (sizeInMegs < 1)
                return null;

            int arraySize = sizeInMegs * 1024 * 1024;
            byte[] byteArray = new Byte[arraySize];

            //This is just so the array has content.
            for (int i = 0; i < arraySize; i++)
                byteArray[i] = Convert.ToByte(i % 255);

            return byteArray;

        }
    }
}
