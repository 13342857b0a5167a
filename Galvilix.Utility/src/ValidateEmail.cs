/*
 * Checks the format of email addresses against a regular expression and removes duplicate
 * addresses from comma-separated lists.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;

namespace Galvilix.Utility
{
    /// <summary>
    /// This is the class to do email validation.
    /// </summary>
    public class ValidateEmail
    {
        public static bool isValid( string email )
        {
            bool isValid = false;
            string expression = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
            Regex reg = new Regex( expression );
            if( String.IsNullOrEmpty( email ) )
            {
                isValid = false;
            }
            else if( reg.IsMatch( email ) )
            {
                isValid = true;
            }
            else
            {
                isValid = false;
            }

            return isValid;
        }

        public static String RemoveDuplicateEmails( String t )
        {
            String s = t;
            if ( !String.IsNullOrEmpty( s ) )
            {
                try
                {
                    System.Collections.ArrayList oldEmailList = new System.Collections.ArrayList( s.Split( ',' ) );
                    System.Collections.ArrayList newEmailList = new System.Collections.ArrayList();
                    foreach ( string tempEmail in oldEmailList )
                    {
                        if ( !newEmailList.Contains( tempEmail ) )
                        {
                            newEmailList.Add( tempEmail );
                        }
                    }
                    s = String.Join( ",", (string[])newEmailList.ToArray( typeof( String ) ) );
                    s = s.Trim( ',' ).Replace( ",,", "," );
                }
                catch ( Exception exp )
                {
                    DBG.ERROR( "ValidateEmail::RemoveDuplicateEmails " + exp.ToString() );
                }
            }
            return s;
        }

    }
}
