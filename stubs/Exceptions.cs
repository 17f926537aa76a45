// Replacement for the outside SST library, which is not served: the exception its callers throw.
namespace SST.Exceptions;

public class CustomException(string message) : Exception(message);
