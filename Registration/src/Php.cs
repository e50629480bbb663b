/*
 * Sends form data to a server script over HTTP POST and pulls out the text following a
 * "php_output:" marker. EscapeArg percent-encodes characters from a fixed table so that values can
 * be placed in the posted data. Post retries up to three times with half-second pauses. It reports
 * problems through its ref parameters and polls a caller-owned abort flag between steps so it can
 * stop early.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
namespace Registration
{
  public class Php
  {
    /// <summary>
    /// Each character is compared against the table in order and replaced by the first match,
    /// otherwise copied. For example, "a b&amp;c" becomes "a%20b%26c". Because '%' is itself in the
    /// table, running the method twice encodes the result again.
    /// </summary>
    public static string EscapeArg(string arg)
    {
    	var escaped = "";
    	for (int ci = 0; ci < arg.Length; ++ci) {
    		char c = arg[ci];
    		bool escape = false;
    		foreach (var item in g_EscapeChars) {
    			if (c == item.m_Char) {
    				escaped += item.m_Escaped;
    				escape = true;
    				break;
    			}
    		}
    		if (!escape) {
    			escaped += c;
    		}
    	}

    	return escaped;
    }

    private struct EscapeChar
    {
    	public EscapeChar (char c, string escaped)
    	{
    		m_Char = c;
    		m_Escaped = escaped;
    	}

    	public char m_Char;
    	public string m_Escaped;
    }

    static EscapeChar[] g_EscapeChars = new EscapeChar[] {
			new EscapeChar (' ', "%20"),
			new EscapeChar ('$', "%24"),
			new EscapeChar ('&', "%26"),
			new EscapeChar ('`', "%60"),
			new EscapeChar ('\'', "%60"),
			new EscapeChar (':', "%3A"),
			new EscapeChar ('<', "%3C"),
			new EscapeChar ('>', "%3E"),
			new EscapeChar ('[', "%5B"),
			new EscapeChar (']', "%5D"),
			new EscapeChar ('{', "%7B"),
			new EscapeChar ('}', "%7D"),
			new EscapeChar ('+', "%2B"),
			new EscapeChar ('#', "%23"),
			new EscapeChar ('%', "%25"),
			new EscapeChar ('@', "%40"),
			new EscapeChar ('/', "%2F"),
			new EscapeChar (';', "%3B"),
			new EscapeChar ('=', "%3D"),
			new EscapeChar ('?', "%3F"),
			new EscapeChar ('\\', "%5C"),
			new EscapeChar ('^', "%5E"),
			new EscapeChar ('|', "%7C"),
			new EscapeChar ('~', "%7E"),
			new EscapeChar ('"', "%22")
    	};

    /// <summary>
    /// Returns the lowercased, trimmed reply, or null after three failed attempts or when abort is
    /// seen. On each failure, error holds the last message and failed_to_conect is true. Because
    /// abort is passed by ref, another thread can set it, and it is checked before the request,
    /// after opening the stream, and after each failed attempt.
    /// </summary>
    public static string Post(string url, string data, ref bool failed_to_conect, ref string error, ref bool abort)
    {
    	failed_to_conect = false;

      for (int i = 0; i < 3; ++i)
      {
        try
        {
						if (abort) {
							return null;
						}
            byte[] byteArray = Encoding.ASCII.GetBytes(data);
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(url);
            webReq.CookieContainer = new CookieContainer();
            webReq.Method = "POST";
            webReq.ContentType = "application/x-www-form-urlencoded";
            webReq.ContentLength = byteArray.Length;
            webReq.UserAgent = "[FastFind Registration Process]";
            webReq.UseDefaultCredentials = true;

            BRIVOBEXCoreCLR.Log.WriteLine("Php request: " + url + " data: " + data);

            // A failure to open the stream is recorded but not thrown, so control falls through to
            // the retry pause.
            Stream requestStream = null;
            try
            {
            	requestStream = webReq.GetRequestStream();
            }
            catch (Exception e)
            {
            	error = "WebReq.GetRequestStream exception: " + e.Message;
            	failed_to_conect = true;
            	requestStream = null;
            }
						if (abort) {
							return null;
						}
            if (requestStream != null)
            {
            	// The flags from an earlier failed attempt are cleared once a connection has been
            	// made.
            	error = null;
            	failed_to_conect = false;

	            // Write our byte data to the Stream
	            requestStream.Write(byteArray, 0, byteArray.Length);
	            requestStream.Close();

	            // Do the request to get the response
	            HttpWebResponse response = (HttpWebResponse)webReq.GetResponse();
	            string responseStr = new StreamReader(response.GetResponseStream()).ReadToEnd();
	            responseStr = Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(responseStr)); // Fix up mixed utf8 and iso-8859-1 encoding
	            response.Close();

							// Only the text after the marker is kept. For example, "header
							// php_output: OK " becomes "ok" after trimming and lowercasing.
							int php_output_i = responseStr.IndexOf("php_output:");
							if (php_output_i != -1)
							{
								php_output_i += "php_output:".Length;
								responseStr = responseStr.Substring(php_output_i, responseStr.Length - php_output_i);
							}
							else
							{
								BRIVOBEXCoreCLR.Log.Write("Received an unexpected php result: " + responseStr);
								// A reply without the marker is still returned without a retry,
								// but it is flagged as a failure, and the whole reply is put in
								// error.
								failed_to_conect = true;
								error = responseStr;
							}

	            responseStr = responseStr.Trim().ToLower();

            	return responseStr;
            }
          }
          catch (Exception e)
          {
            error = "Php.Post exception: " + e.Message;
            failed_to_conect = true;
          }
					if (abort) {
						return null;
					}
					// Waits 500 ms between attempts, so three failures take at least about one
					// second of sleeping on top of the request time.
					Thread.Sleep(500);
      }
      return null;
    } // Post
  } // class Php

} // namespace Registration
