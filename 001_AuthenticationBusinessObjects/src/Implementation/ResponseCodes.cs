using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Authentication.BusinessObjects.Implementation
{
    /// <summary>
    /// Response codes
    /// </summary>
    /// <seealso cref="System.Collections.Generic.Dictionary{System.String, System.String}" />
    [ExcludeFromCodeCoverage]
    public class ResponseCodes : Dictionary<string, string>
    {
    }
}
