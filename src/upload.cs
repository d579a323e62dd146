using UnityEngine;
using System.Collections;

using System.Xml;
using System;
using System.Net;
using System.Text;
using System.IO;

public class upload : MonoBehaviour {
    private string currentReferal;
    public bool done;
    public bool failed;
    /// <summary>
    /// Keeps only ASCII letters, so "Ab-c1\r" becomes "Abc", which also strips stray carriage
    /// returns from the split lines.
    /// </summary>
    public string filterString (string str) {

        string outputStr = string.Empty;

        foreach(char c in str) {

            if(char.IsLetter(c) && c < 128) {

                outputStr += c.ToString();

            }
        }

        return outputStr;
    }
    /// <summary>
    /// Blocks while the list downloads. Only list entries are filtered, so the entered code matches
    /// only if it is already pure ASCII letters.
    /// </summary>
    public bool uploadReferal(string referal) {
        using WebClient client = new WebClient();
        byte[] listData = client.DownloadData("http://games.example/referalpeople.txt");
        string listText = Encoding.UTF8.GetString(listData);
        string[] list = listText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
        bool listed = false;
        foreach (string p in list)
        {
            if(referal != string.Empty && filterString(p) == referal)
            {
                listed = true;
            }
        }
        if(listed)
        {
            // Must be set before the coroutine starts, because the coroutine reads this field.
            currentReferal = referal;
            done = false;
            failed = false;
        // The string must match the coroutine's method name exactly. True means the upload
        // started, not that it finished.
        StartCoroutine("UploadReferals");
        return true;

        }
        return false;
    }
    // Upload referals to the server
    IEnumerator UploadReferals() {
        // Create an xml document holding the referal
        XmlDocument referalXml = new XmlDocument();
        
        // The code is expected to hold only letters here, so the markup stays well-formed.
        referalXml.LoadXml("<referals>" + currentReferal+ "</referals>");

        // Convert the referal xml to a byte array
        byte[] referalData = System.Text.Encoding.UTF8.GetBytes(referalXml.OuterXml);
        
        // Create a valid random file name
        string fileName = Path.GetRandomFileName();

        // Remove the dot and file format extension from the random file name
        fileName = fileName.Substring(0,6); fileName = fileName.ToUpper(); fileName += ".xml";

        // Create a new www form
        WWWForm form = new WWWForm();
        print("form created ");
        // Add the main post variables
        form.AddField( "action", "level upload" );
        form.AddField("file", "file");
        // Add the binary data
        form.AddBinaryData("file", referalData, fileName, "text/xml" );
        print("binary data added ");
        // Create a new www element to handle the post

        WWW w = new WWW("http://games.example/referal.php", form);
        print("www created");
        // Wait for the download to finish
        yield return w;
        print("after yield w");
        // Check for errors
        if(w.error != null) {
            failed = true;
            print("error");
            print(w.error);
        }
        // We can assume the download was sucessfull
        else if(w.uploadProgress == 1 && w.isDone){

            // Wait 5 seconds for the server to index the new resources
            yield return new WaitForSeconds( 5 );

            // Fetches the file back under its uploaded name, e.g. "ABCDEF.xml", built from the
            // first six characters of the random name, upper-cased.
            WWW w2 = new WWW( "http://games.example/referals/" + fileName );

            // Wait for the download
            yield return w2;

            // Check for errors
            if(w2.error != null) {
                failed = true;
                print("error 2");
                print(w2.error);
            }
            // Check if the file has any content
            else if(w2.text != null && w2.text != string.Empty) {
                
                // Check if the document contains a referals xml element, this is to avoid processing non
                // xml complied data
                if(w2.text.Contains("<referals>") && w2.text.Contains("</referals>")) {

                    print("Level File " + fileName + " Contents are: \n\n" + w2.text);

                    print("Finished Uploading Level " + fileName);
                }
                else {
                    print("Level File " + fileName + " is Invalid");
                }
            }
            else {
                print("Level File " + fileName + " is Empty");
            }
        }
        // Set on every path, errors included, so read failed alongside done.
        done = true;
    }
}
