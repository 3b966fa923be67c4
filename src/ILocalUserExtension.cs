/*
 * Extends Unity's local social-platform user with an identity-verification request whose outcome
 * arrives through a callback, invoked synchronously before the method returns.
 */
using System;

public static class ILocalUserExtension
{
	public static void GenerateIdentityVerificationSignature(this UnityEngine.SocialPlatforms.ILocalUser user, Action<bool, string> callback)
	{
		// In the editor the callback gets true and a fixed JSON text; on other platforms it gets
		// false and a message, so callers must check the flag before parsing the text.
		if (UnityEngine.Application.isEditor)
		{
			string fakeExampleSignature = "{ \"publicKeyUrl\" : \"https://static.gc.apple.com/public-key/gc-prod-3.cer\", \"signature\" : \"jHunzi0LlKKHR5FP3KkXNr+sB4fIysvriaCNo55P6g0Uptv25/Zrlemd1h81b6E3VH73QLmKfQuoHKoTNqQWODsOj8b+RRUsMvcWknM+NekDKCLARYJ7MmauS3T9l2huvPnh/0gchtJFjNq8wzi8QPUQG5eATd8bXmZp9D5UOR5hne6Oo6Of9CbKR7cRdjSQJh8xQC5VlIrs/ejU+bQe7AJW02M1mflcZjL+d/LqK3+QKW3DHYx05Xsoq+fS/cDb7CTIG+MIWJWIFJZ7WZ/Lz2lkFFs7NjDwQFL0pDZILkffp9NV/KYs5c4S3T+o/klpm735AnXbEWIA8h5gPQbJ8Q==\", \"salt\" : \"Q3RG7Q==\", \"timestamp\" : 1536932010234}";
			callback(true, fakeExampleSignature);
			return;
		}
		else
		{
			callback(false, "Current platform doesn't support GameCenter.");
		}
		return;
	}
}
