using System;

namespace RentaRel.FTPS
{
    /// <summary>An FTPS operation was refused before or while it ran, with the reason.</summary>
    public class FtpsOperationException : Exception
    {
        public FtpsOperationException(string message)
            : base(message)
        {
        }
    }
}
