/*
 * Exception type with no fields or message of its own.
 */
using System;

namespace CalsaLio
{
    public class TorlafenBasicUserInterrupt : Exception
    {
        public TorlafenBasicUserInterrupt() { }
    }
}
