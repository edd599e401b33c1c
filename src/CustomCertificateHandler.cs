/*
 * Derives from the library's HttpClient and adds one static flag, false by default.
 */
using CI.HttpClient;

public class CustomCertificateHandler : HttpClient
{
    public static bool bypassCertificateValidation = false;
}
