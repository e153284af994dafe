/*
 * Handles the postback of an upload form that stores a zip archive in the site's updates folder
 * and records it in a JSON definition file. btnUpload_Click stops when page validation fails;
 * otherwise UploadFile builds the stored name from the chosen device and the typed version, checks
 * the extension and replaces any file of the same name. It then calls UpdateDefinitionFile, which
 * merges the new version into the existing JSON and rewrites the whole file. Each outcome message
 * passes through MessageStatus into lblStatus.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.App.MobileUpdates
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// These paths are relative to the application root; after Path.Combine with
        /// Server.MapPath("~/"), FixSlashes turns their forward slashes into backslashes.
        /// </summary>
        private const string BASE_DIRECTORY = "App/MobileUpdates/";
        private const string UPDATE_DIRECTORY = "App/MobileUpdates/updates/";
        private const string UPLOAD_FILE = "prirenor.mobile.updates.json.txt";
        private const string VALID_FILE_EXTENSION = ".zip";

        /// <summary>
        /// Set by UploadFile on each branch and copied into lblStatus at the end of that method.
        /// </summary>
        public string MessageStatus 
        {
            get;
            set;
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            // Clearing and hiding the label here keeps a previous upload result from showing
            // beside the validation errors.
            if (!Page.IsValid)
            {
                lblStatus.Text = string.Empty;
                lblStatus.Visible = false;

                return;
            }

            UploadFile();
        }

        private void UploadFile()
        {
            if (fileUpdates.HasFile)
            {
                try
                {
                    string file_extension = Path.GetExtension(fileUpdates.FileName);
                    string numberVersion = txtVersion.Text;
                    // Only the client file's extension is used; the stored name comes from the
                    // device and the version, e.g. device "android" and version "1.2" give
                    // "Prirenor-android-1.2.zip".
                    string device = ddlDevice.SelectedItem.Value;

                    lblStatus.Text = string.Empty;
                    lblStatus.Visible = false;

                    // The name of the file to upload
                    string filename = String.Format("Prirenor-{0}-{1}{2}", device, numberVersion, VALID_FILE_EXTENSION);

                    //Validate the extension of the file
                    if (ValidFileExtension(file_extension))
                    {
                        //Creating the directory.
                        string local_directory = FixSlashes(Path.Combine(Server.MapPath("~/"), UPDATE_DIRECTORY));
                        // An existing file with this name is deleted before SaveAs, so
                        // re-uploading a version replaces it on disk.
                        string local_path = FixSlashes(Path.Combine(local_directory, filename));

                        if (!Directory.Exists(local_directory))
                        {
                            Directory.CreateDirectory(local_directory);
                        }

                        // We check if the file exists.
                        if (File.Exists(local_path))
                        {
                            //Delete the file.
                            File.Delete(local_path);
                        }

                        // We put the file in the directory
                        fileUpdates.SaveAs(local_path);
                        // The definition file is updated only when the posted content is
                        // non-empty.
                        if (fileUpdates.PostedFile != null && fileUpdates.PostedFile.ContentLength > 0)
                        {
                            UpdateDefinitionFile(filename, numberVersion, device);
                            MessageStatus = "Upload status: File uploaded!";
                            // Only the success branch sets a background color on the label.
                            lblStatus.BackColor = ColorTranslator.FromHtml("#008800");
                        }
                        else
                        {
                            MessageStatus = "Upload status: File was not uploaded!";
                        }
                    }
                    else
                    {
                        MessageStatus = "Only .zip formats is allowed.";
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the file operations or from the JSON merge in
                    // UpdateDefinitionFile end up here, and their message is shown on the page.
                    MessageStatus = "Upload status: The file could not be uploaded. The following error occured: " + ex.Message;
                }
            }
            else
            {
                MessageStatus = "You did not specify a file to upload.";
            }

            lblStatus.Visible = true;
            lblStatus.Text = MessageStatus;
        }

        /// <summary>
        /// Produces {"devices": {device: {"currentVersion": v, "updates": {v: {filename, version,
        /// url}}}}}, keeping the entries already in the file.
        /// </summary>
        private void UpdateDefinitionFile(string filename, string numberVersion, string device)
        {
            //To find out if the file is in the directory. 
            string updates_file = FixSlashes(Path.Combine(Server.MapPath("~/"), "App/MobileUpdates/prirenor.mobile.updates.json.txt"));

            JObject global = new JObject();

            JObject currentVersion = new JObject();
            currentVersion[device] = JObject.FromObject(new
            {
                currentVersion = numberVersion
            });

            JObject update = new JObject();
            // The url is UPDATE_DIRECTORY plus the file name, so it keeps forward slashes and
            // stays relative to the site root.
            update[numberVersion] = JObject.FromObject(new
            {
                filename = filename,
                version = numberVersion,
                url = UPDATE_DIRECTORY + filename
            });

            if (File.Exists(updates_file))
            {
                // The code expects a top-level "devices" object in the existing file, and for a
                // known device an "updates" object inside it.
                dynamic definition = JsonConvert.DeserializeObject(File.ReadAllText(updates_file));

                if (definition != null)
                {
                    if (definition["devices"][device] != null)
                    {
                        //The device exists.
                        dynamic existingUpdate = definition["devices"][device]["updates"][numberVersion];
                        // currentVersion moves to the uploaded version even when that version
                        // already has an entry; such an entry is left unchanged.
                        definition["devices"][device]["currentVersion"] = numberVersion;

                        if (existingUpdate == null)
                        {
                            //If there is no update for this version, add it.
                            definition["devices"][device]["updates"][numberVersion] = update[numberVersion];
                        }
                    }
                    else
                    {
                        //If the device does not exist, create it.
                        definition["devices"][device] = currentVersion[device];
                        // A new device starts with the fragment built above, whose "updates"
                        // object holds only this version.
                        definition["devices"][device]["updates"] = update;
                    }

                    // Reusing the file's own devices object keeps every other device when the file
                    // is rewritten.
                    currentVersion = definition["devices"];
                }
                else
                {
                    // Reached when deserialization yields null, for example when the file is
                    // empty.
                    currentVersion[device]["updates"] = update;
                }
            }
            else 
            {
                //If not exists, create it.
                currentVersion[device]["updates"] = update;
            }

            global["devices"] = currentVersion;

            //Creating the new file or over write.
            using (StreamWriter file = new StreamWriter(updates_file, false))
            {
                // The writer is opened with append set to false, so the file is replaced entirely
                // by the indented JSON.
                file.Write(JsonConvert.SerializeObject(global, Formatting.Indented));
            }
        }

        private static string FixSlashes(string filePath)
        {
            return filePath.Replace("/", "\\");
        }

        private static bool ValidFileExtension(string extension)
        {
            // Comparison is done on the lower-cased extension, so ".ZIP" passes, while an empty
            // extension or ".zipx" fails.
            return extension.ToLower().Equals(VALID_FILE_EXTENSION);
        }
    }
}
