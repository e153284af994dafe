/*
 * Serves the HTTP endpoints under api/CaseResource for the discussions, comments, files,
 * attachments, tags, timelines and work item assignees of a case. Most write endpoints take a
 * JObject body whose "content" holds the resource and whose optional "attachmentsToCreate" and
 * "attachmentsToDelete" hold GUID lists. CreateResource turns that body into a CaseResource, which
 * is then handed to ICaseResourceManager. The endpoints come in two families. The plain ones
 * exchange integer user ids. The Guid-suffixed ones exchange user GUIDs and convert them to ids
 * before the manager call, or back to GUIDs afterwards, through IUserManager.getUser. Several Guid
 * endpoints also reject attachment names or radNumber values flagged by
 * UtilServer.ContainsXSSCharacters, or check case access through ValidateAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.Security;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Interfaces.CaseResources;
using PrireNor.Web.Interfaces.CaseResources.Model;
using PrireNor.Defs;
using PrireNor.Organization;
using PrireNor.Web.Interfaces.Process.Models;
using PrireNor.Web.Interfaces.Rest.Util;
using PrireNor.Web.Services.Rest.CaseHandler.Facade;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirenor.CaseResources;
using Prirenor.Metadata;

namespace PrivaTo.Rest.Controllers.CaseResources {
    /// <summary>
    /// Every route below is relative to api/CaseResource. The two attributes above set which
    /// authentication schemes the actions accept.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/CaseResource")]
    public class CaseResourcesController : ApiController {
        /// <summary>
        /// Handles storage and retrieval of every kind of case resource. Almost every action ends
        /// in one of its calls.
        /// </summary>
        private readonly ICaseResourceManager _caseResourceManager;
        /// <summary>
        /// Supplies the caller's credential. It is used to stamp or check comment authors and to
        /// gate file and timeline access.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Looks up a user by integer id or by GUID. The Guid endpoints call it once per user value
        /// they convert.
        /// </summary>
        private readonly IUserManager _userManager;
        /// <summary>
        /// Its ValidateUserEnumeration check runs first in many of the id-based endpoints and in
        /// UpdateFileGuid.
        /// </summary>
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        /// <summary>
        /// Read directly only by UpdateFileGuid, to fetch the stored file and keep its original
        /// author.
        /// </summary>
        private readonly ICaseResourceRepository _caseResourceRepository;
        /// <summary>
        /// Used only by ValidateAccess, for the case-level access check.
        /// </summary>
        private readonly ICaseHandlerFacade _caseHandlerFacade;

        /// <summary>
        /// All dependencies come from the caller and are stored without null checks, so a missing
        /// one fails only when an action first uses it.
        /// </summary>
        public CaseResourcesController(ICaseResourceManager caseResourceManager, IAuthenticationService authenticationService, IUserManager userManager,
            IAuthorizationHandlerFacade authorizationFacade, ICaseResourceRepository caseResourceRepository, ICaseHandlerFacade caseHandlerFacade) {
            _caseResourceManager = caseResourceManager;
            _authenticationService = authenticationService;
            _userManager = userManager;
            _authorizationFacade = authorizationFacade;
            _caseResourceRepository = caseResourceRepository;
            _caseHandlerFacade = caseHandlerFacade;
        }

        #region Discussion

        /// <summary>
        /// The body is stored as sent. Its user fields must already be integer ids, because no GUID
        /// conversion happens on this path.
        /// </summary>
        [HttpPost]
        [Route("Discussion")]
        [Obsolete("SaveDiscussion by ids is deprecated, please use SaveDiscussionGuid instead.")]
        public HttpResponseMessage SaveDiscussion([FromBody] JObject json) {
            _authorizationFacade.ValidateUserEnumeration();
            var resource = CreateResource<Discussion>(json);
            _caseResourceManager.SaveCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.Created);
        }

        [HttpPost]
        [Route("DiscussionGuid")]
        public HttpResponseMessage SaveDiscussionGuid([FromBody] JObject json) {
            // The content is read as CommentGuid only to inspect attachment names. The real
            // GUID-to-id conversion happens later, in DiscussionFromGuidToId.
            var discussionGuid = JsonConvert.DeserializeObject<CommentGuid>(json["content"].ToString());
            // Only the first attachment's name is checked. A flagged name rejects the whole
            // request with 400 before anything is saved.
            if (discussionGuid.Attachments.Count > 0) {
                var nameAttachment = discussionGuid.Attachments[0].Name;
                if (nameAttachment != null) {
                    if (UtilServer.ContainsXSSCharacters(nameAttachment.ToString())) {
                        var message = new HttpResponseMessage(HttpStatusCode.BadRequest) {
                            Content = new StringContent("Some fields have illegal characters"),
                            ReasonPhrase = "Some fields have illegal characters"
                        };
                        throw new HttpResponseException(message);
                    }
                }
            }

            // DiscussionFromGuidToId replaces the GUID users with integer ids, so that
            // CreateResource can deserialize the content as Discussion.
            var resource = CreateResource<Discussion>(DiscussionFromGuidToId(json));
            _caseResourceManager.SaveCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.Created);
        }

        [HttpPut]
        [Route("Discussion")]
        [Obsolete("UpdateDiscussion by ids is deprecated, please use UpdateDiscussionGuid instead.")]
        public HttpResponseMessage UpdateDiscussion([FromBody] JObject json) {
            // Returns 200 rather than 201 because UpdateCaseResource changes an existing resource.
            var resource = CreateResource<Discussion>(json);
            _caseResourceManager.UpdateCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpPut]
        [Route("DiscussionGuid")]
        public HttpResponseMessage UpdateDiscussionGuid([FromBody] JObject json) {
            // Uses the same GUID-to-id conversion as SaveDiscussionGuid, but skips the
            // attachment-name check.
            var resource = CreateResource<Discussion>(DiscussionFromGuidToId(json));
            _caseResourceManager.UpdateCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("Discussion")]
        [Obsolete("GetDiscussions by ids is deprecated, please use GetDiscussionsGuid instead.")]
        public IEnumerable<Discussion> GetDiscussions(string globalParent)
        {
            _authorizationFacade.ValidateUserEnumeration();
            return _caseResourceManager.GetDiscussions(globalParent);
        }

        [HttpGet]
        [Route("DiscussionGuid")]
        public IEnumerable<DiscussionGuid> GetDiscussionsGuid(string globalParent)
        {
            // Each integer user id is mapped to a GUID with one getUser lookup. Select is lazy, so
            // these lookups run while the response is serialized.
            return _caseResourceManager.GetDiscussions(globalParent).Select(discussion => DiscussionGuid.Parse(discussion, id => _userManager.getUser(id).UserGuid));
        }

        #endregion

        #region Comments

        [HttpPost]
        [Route("Comment")]
        [Obsolete("SaveComment by ids is deprecated, please use SaveCommentGuid instead.")]
        public HttpResponseMessage SaveComment([FromBody] JObject json) {
            _authorizationFacade.ValidateUserEnumeration();
            // The content is deserialized only so its author can be checked against the caller.
            var commentGuid = JsonConvert.DeserializeObject<Comment>(json["content"].ToString());

            var credential = _authenticationService.LoadCredential(HttpContext.Current);
            // A comment may name only the caller as author. A different non-null user gives 406. A
            // missing user is filled in with the caller's id.
            if (commentGuid.User != null && commentGuid.User != credential.UserId)
                return Request.CreateResponse(HttpStatusCode.NotAcceptable);
            if (commentGuid.User == null) {
                commentGuid.User = credential.UserId;

                // CreateResource reads the JSON, not the object above. Without writing the object
                // back into content, the filled-in author would be lost.
                json["content"] = JObject.Parse(JsonConvert.SerializeObject(commentGuid));
            }
            var resource = CreateResource<Comment>(json);
            _caseResourceManager.SaveCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.Created);
        }

        [HttpPost]
        [Route("CommentGuid")]
        public HttpResponseMessage SaveCommentGuid([FromBody] JObject json) {
            // Applies the same author rule as SaveComment, but compares the content's user with
            // credential.GuidUser instead of the integer id.
            var commentGuid = JsonConvert.DeserializeObject<CommentGuid>(json["content"].ToString());

            var credential = _authenticationService.LoadCredential(HttpContext.Current);
            if (commentGuid.User != null && commentGuid.User != credential.GuidUser)
                return Request.CreateResponse(HttpStatusCode.NotAcceptable);
            if (commentGuid.User == null) {
                commentGuid.User = credential.GuidUser;
                // Writes the filled-in GUID author back so that the later Comment.Parse step sees
                // it.
                json["content"] = JObject.Parse(JsonConvert.SerializeObject(commentGuid));
            }

            // Only the first attachment's name is checked. A flagged name returns 400 before the
            // comment is converted or saved.
            if (commentGuid.Attachments.Count > 0) {
                var nameAttachment = commentGuid.Attachments[0].Name;
                if (nameAttachment != null) {
                    if (UtilServer.ContainsXSSCharacters(nameAttachment.ToString())) {
                        var message = new HttpResponseMessage(HttpStatusCode.BadRequest) {
                            Content = new StringContent("Some fields have illegal characters"),
                            ReasonPhrase = "Some fields have illegal characters"
                        };
                        throw new HttpResponseException(message);
                    }
                }
            }

            // Maps the author GUID to its integer id. The body is then copied, its content
            // replaced by the id-based comment, and round-tripped through serialization so that
            // CreateResource can deserialize it as Comment.
            var comment = Comment.Parse(commentGuid, id => _userManager.getUser(id).Id);
            var commentJObject = JObject.Parse(json.ToString());
            commentJObject["content"] = JObject.Parse(JsonConvert.SerializeObject(comment));
            json = JObject.Parse(JsonConvert.SerializeObject(commentJObject));

            var resource = CreateResource<Comment>(json);
            _caseResourceManager.SaveCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.Created);
        }

        [HttpDelete]
        [Route("Comment")]
        [Obsolete("DeleteComment by ids is deprecated, please use DeleteCommentGuid instead.")]
        public HttpResponseMessage DeleteComment(JObject json) {
            _authorizationFacade.ValidateUserEnumeration();
            var resource = CreateResource<Comment>(json);
            // Guid.Parse throws if the comment's Guid is null or not a GUID, so nothing is deleted
            // in that case.
            var guid = Guid.Parse(((Comment)resource.Content).Guid);
            _caseResourceManager.DeleteCaseResource(guid, resource.AttachmentsToDelete);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpDelete]
        [Route("CommentGuid")]
        public HttpResponseMessage DeleteCommentGuid(JObject json) {
            // Only the resource's Guid and its attachmentsToDelete are used, so no user conversion
            // is needed here.
            var resource = CreateResource<CommentGuid>(json);
            var guid = Guid.Parse(((CommentGuid)resource.Content).Guid);
            _caseResourceManager.DeleteCaseResource(guid, resource.AttachmentsToDelete);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpDelete]
        [Route("Tag/{idTag:length(0,50)}")]
        public HttpResponseMessage DeleteTag(string idTag) {
            // Passes true to mark the resource as deleted instead of calling DeleteCaseResource.
            // The route caps idTag at 50 characters, but Guid.Parse still throws on text that is
            // not a GUID.
            _caseResourceManager.MarkCaseResourceAsDeleted(true, Guid.Parse(idTag));
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("{idParent:length(0,50)}/Comment")]
        [Obsolete("GetComments by ids is deprecated, please use GetCommentsGuid instead.")]
        public IEnumerable<Comment> GetComments(string idParent, long dateTime, int count) {
            _authorizationFacade.ValidateUserEnumeration();
            // dateTime and count are passed unchanged to the manager, which applies them. new Guid
            // throws for a parent that is not a GUID.
            return _caseResourceManager.GetComments(new Guid(idParent), dateTime, count);
        }

        [HttpGet]
        [Route("{idParent:length(0,50)}/CommentGuid")]
        public IEnumerable<CommentGuid> GetCommentsGuid(string idParent, long dateTime, int count) {
            // Same query as GetComments, with each comment's integer user id mapped to a GUID
            // lazily during serialization.
            return _caseResourceManager.GetComments(new Guid(idParent), dateTime, count).Select(comment => CommentGuid.Parse(comment, id => _userManager.getUser(id).UserGuid));
        }

        [HttpGet]
        [Route("{idParent:length(0,50)}/Comment/Count")]
        public HttpResponseMessage GetCountComments(string idParent) {
            var quantity = _caseResourceManager.GetCountComments(new Guid(idParent));
            // The anonymous object serializes as {"quantity": n}.
            return Request.CreateResponse(HttpStatusCode.OK, new { quantity });
        }
        #endregion

        #region Files

        [HttpGet]
        [Route("File/Count")]
        public HttpResponseMessage GetCountFiles(string globalParent) {
            // Counts by the string globalParent, whereas the comment count is keyed by a parsed
            // GUID.
            var quantity = _caseResourceManager.GetCountFiles(globalParent);
            return Request.CreateResponse(HttpStatusCode.OK, new { quantity });
        }

        [HttpGet]
        [Route("Util/CurrentTime")]
        public HttpResponseMessage GetCurrentTime() {
            var milliseconds = DateTimeHelper.GetCurrentUtcMilliseconds();
            // Serializes as {"milliseconds": n}, holding the server's current UTC time in
            // milliseconds.
            return Request.CreateResponse(HttpStatusCode.OK, new { milliseconds });
        }

        [HttpPost]
        [Route("Attachment")]
        public HttpResponseMessage SaveAttachment() {
            // Reads a form post rather than JSON. The "guid" form field names the attachment, and
            // Guid.Parse throws if that field is absent or malformed.
            var guid = Guid.Parse(HttpContext.Current.Request.Form["guid"]);
            string fileName;
            // FileHelper pulls the file bytes from the current request and returns the file name
            // through the out parameter.
            var dataByte = new FileHelper().ExtractFileAsBinaryFromRequest(HttpContext.Current, out fileName);
            _caseResourceManager.SaveAttachment(new Attachment(guid, dataByte, fileName));
            // Responds 201 with the extracted file name as {"fileName": ...}.
            return Request.CreateResponse(HttpStatusCode.Created, new { fileName });
        }

        [HttpDelete]
        [Route("Attachment")]
        public HttpResponseMessage DeleteAttachment(JObject json) {
            // The body is deserialized as File, so the GUID deleted is the file resource's own
            // Guid, together with any attachmentsToDelete it lists.
            var resource = CreateResource<File>(json);
            var guid = Guid.Parse(((File)resource.Content).Guid);
            _caseResourceManager.DeleteCaseResource(guid, resource.AttachmentsToDelete);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("Attachment/{idAttachment:length(0,50)}")]
        public HttpResponseMessage DownloadAttachment(string idAttachment) {
            // new Guid throws for an id that is not a GUID.
            var attachment = _caseResourceManager.GetAttachment(new Guid(idAttachment));
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(attachment.Data) };
            // Content-Disposition "attachment" with the stored name makes browsers save the bytes
            // as a download rather than display them. The octet-stream type keeps the content
            // opaque to the client.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = attachment.Name };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            return response;
        }

        [HttpGet]
        [Route("Mobile/Attachment/{idAttachment:length(0,50)}")]
        public HttpResponseMessage DownloadAttachmentFromMobile(string idAttachment, string sessionId) {
            // Returns exactly what DownloadAttachment returns, under a separate mobile route.
            return DownloadAttachment(idAttachment);
        }

        [HttpPut]
        [Route("Attachment")]
        public IHttpActionResult MarkAttachmentsAsDeleted(bool markAsDeleted, [FromBody] string guids) {
            // The guids string arrives as one raw body value and is passed to the manager
            // unparsed. markAsDeleted chooses between marking and unmarking.
            _caseResourceManager.MarkAttachmentsAsDeleted(markAsDeleted, guids);
            return Ok();
        }

        [HttpPost]
        [Route("File")]
        [Obsolete("SaveFile by ids is deprecated, please use SaveFileGuid instead.")]
        public HttpResponseMessage SaveFile([FromBody] JObject json) {
            _authorizationFacade.ValidateUserEnumeration();
            var resource = CreateResource<File>(json);
            _caseResourceManager.SaveCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.Created);
        }

        [HttpPost]
        [Route("FileGuid")]
        public HttpResponseMessage SaveFileGuid([FromBody] JObject json) {
            // Sanitize HTML-escapes angle brackets in the raw content text before deserializing.
            // Any < or > in the file's fields is therefore stored as &lt; or &gt;.
            var fileGuid = JsonConvert.DeserializeObject<FileGuid>(Sanitize(json));
            // Converts the GUID-based file into the id-based File, mapping each user GUID to its
            // integer id.
            var f = File.Parse(fileGuid,
                id => _userManager.getUser(id).Id);
            var content = JObject.Parse(json.ToString());
            var credential = _authenticationService.LoadCredential();

            // Access is checked against the file's GlobalParent only after parsing, and before
            // anything is written. A denial gives 401.
            if (!_caseResourceManager.ValidateAccess(credential, f.GlobalParent))
                throw new HttpResponseException(HttpStatusCode.Unauthorized);

            // Replaces content with the escaped, id-based file so that CreateResource stores the
            // converted form.
            json["content"] = JObject.Parse(JsonConvert.SerializeObject(f));
            var resource = CreateResource<File>(json);
            _caseResourceManager.SaveCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.Created);
        }

        /// <summary>
        /// Works on the JSON text of content, so it escapes brackets in every key and value. For
        /// example, {"name":"&lt;b&gt;"} becomes {"name":"&amp;lt;b&amp;gt;"}. It throws if the
        /// body has no content key.
        /// </summary>
        private string Sanitize(JObject json) {
            var sanitizedContent = json["content"].ToString().Replace("<", "&lt;").Replace(">", "&gt;");
            return sanitizedContent;
        }

        [HttpPut]
        [Route("File")]
        [Obsolete("SaveFile by ids is deprecated, please use SaveFileGuid instead.")]
        public HttpResponseMessage UpdateFile([FromBody] JObject json) {
            _authorizationFacade.ValidateUserEnumeration();
            // Stores the body as sent, with integer user ids, through UpdateCaseResource.
            var resource = CreateResource<File>(json);
            _caseResourceManager.UpdateCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpPut]
        [Route("FileGuid")]
        public HttpResponseMessage UpdateFileGuid([FromBody] JObject json) {
            _authorizationFacade.ValidateUserEnumeration();
            var fileGuid = JsonConvert.DeserializeObject<FileGuid>(json["content"].ToString());
            
            var userId = 0; 
            // Loads the stored file and reads its "user" field, so that the update keeps the
            // original author rather than whoever the request names.
            var userGuidFromSavedFile = _caseResourceRepository.GetFile(Guid.Parse(fileGuid.Guid)).Content;
            var userFromSavedFile = JObject.Parse(userGuidFromSavedFile)["user"].ToString();
            var f = File.Parse(fileGuid, id => _userManager.getUser(id).Id);
            // If the stored user does not parse as an integer, f keeps the user mapped from the
            // request's GUID.
            if (int.TryParse(userFromSavedFile, out userId)) f.User = userId;
            var content = JObject.Parse(json.ToString());
            // The file with the preserved author replaces the request content before
            // CreateResource builds the resource.
            json["content"] = JObject.Parse(JsonConvert.SerializeObject(f));
            var resource = CreateResource<File>(json);
            _caseResourceManager.UpdateCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("File")]
        [Obsolete("SaveFile by ids is deprecated, please use SaveFileGuid instead.")]
        public IEnumerable<File> GetFiles(string globalParent, long dateTime, int count) {
            _authorizationFacade.ValidateUserEnumeration();
            // Returns files with integer user ids. dateTime and count go straight to the manager.
            return _caseResourceManager.GetFiles(globalParent, dateTime, count);
        }

        [HttpGet]
        [Route("FileGuid")]
        public IEnumerable<FileGuid> GetFilesGuid(string globalParent, long dateTime, int count) {
            var credential = _authenticationService.LoadCredential();
            // globalParent doubles as the case number for both access checks, which run before any
            // file is read.
            ValidateAccess(globalParent, credential);
            // Each file's user id is mapped to a GUID lazily while the response is serialized.
            return _caseResourceManager.GetFiles(globalParent, dateTime, count).Select(file => FileGuid.Parse(file, id => _userManager.getUser(id).UserGuid));
        }

        [HttpGet]
        [Route("File/Thumbnails")]
        public JObject GetFileThumbnails(string guids, int width, int height, string globalParent) {
            var credential = _authenticationService.LoadCredential();
            ValidateAccess(globalParent, credential);
            // guids is passed unparsed to the manager along with the requested width and height.
            List<Attachment>
                attachments = _caseResourceManager.GetFileThumbnails(guids, width, height);
            JObject tumbnails = new JObject();
            foreach (Attachment attachment in attachments)
            {
                // Builds an object keyed by attachment GUID with base64 data as values.
                // JObject.Add throws if two attachments share a GUID.
                tumbnails.Add(attachment.Guid.ToString(), attachment.DataAsBase64);
            }

            return tumbnails;
        }

        #endregion

        #region Tags

        [HttpPost]
        [Route("Tag")]
        public HttpResponseMessage SaveTag([FromBody] JObject json) {
            // Tags are stored as sent and deserialized as TagLabel, with no user conversion and no
            // access check.
            var resource = CreateResource<TagLabel>(json);
            _caseResourceManager.SaveCaseResource(resource.Content, resource.AttachmentsToCreate, resource.AttachmentsToDelete);

            return Request.CreateResponse(HttpStatusCode.Created);
        }

        [HttpGet]
        [Route("Tag")]
        public IEnumerable<TagLabel> GetTags(string globalParent) {
            // Lists the tags for the given parent straight from the manager.
            return _caseResourceManager.GetTags(globalParent);
        }

        #endregion

        #region Time Lines

        [HttpGet]
        [Route("TimeLine")]
        [Obsolete("GetTimeLine by ids is deprecated, please use GetTimeLineGuid instead.")]
        public TimeLineInfo GetTimeLine(int? idCase = null, string radNumber = null) {
            _authorizationFacade.ValidateUserEnumeration();

            TimeLineInfo timeLineInfo = null;
            // idCase takes precedence when both parameters are given. A blank radNumber counts as
            // absent.
            if (idCase.HasValue) {
                timeLineInfo = _caseResourceManager.GetTimeLineByCaseId(_authenticationService.LoadCredential(HttpContext.Current), idCase.Value);
            }
            else if (!string.IsNullOrWhiteSpace(radNumber)) {
                // radNumber is URL-decoded before the lookup, so an encoded value such as one
                // containing %2F reaches the manager decoded.
                timeLineInfo = _caseResourceManager.GetTimeLineByRadNumber(_authenticationService.LoadCredential(HttpContext.Current), HttpUtility.UrlDecode(radNumber));
            }
            else {
                var message = new HttpResponseMessage(HttpStatusCode.BadRequest) {
                    Content = new StringContent("At least one parameter is required (idCase,radNumber)"),
                    ReasonPhrase = "At least one parameter is required (idCase,radNumber)"
                };
                throw new HttpResponseException(message);
            }
            return timeLineInfo;
        }

        [HttpGet]
        [Route("TimeLineGuid")]
        public TimeLineInfoGuid GetTimeLineGuid(int? idCase = null, string radNumber = null) {
            // radNumber is checked for flagged characters before the parameter check and before
            // any lookup.
            if (UtilServer.ContainsXSSCharacters(radNumber)) {
                var message = new HttpResponseMessage(HttpStatusCode.BadRequest) {
                    Content = new StringContent("Some fields have illegal characters"),
                    ReasonPhrase = "Some fields have illegal characters"
                };
                throw new HttpResponseException(message);
            }

            TimeLineInfo result = null;
            // With neither idCase nor a non-blank radNumber the request fails with 400. This means
            // the branch chain below always assigns result.
            if (!idCase.HasValue && string.IsNullOrWhiteSpace(radNumber)) {
                var message = new HttpResponseMessage(HttpStatusCode.BadRequest) {
                    Content = new StringContent("At least one parameter is required (idCase,radNumber)"),
                    ReasonPhrase = "At least one parameter is required (idCase,radNumber)"
                };
                throw new HttpResponseException(message);
            }

            // The lookup precedence and URL-decoding match GetTimeLine.
            try {
                if (idCase.HasValue)
                    result = _caseResourceManager.GetTimeLineByCaseId(_authenticationService.LoadCredential(HttpContext.Current), idCase.Value);
                else if (!string.IsNullOrWhiteSpace(radNumber))
                    result = _caseResourceManager.GetTimeLineByRadNumber(_authenticationService.LoadCredential(HttpContext.Current), HttpUtility.UrlDecode(radNumber));
            }
            catch (AdhocException timelineEx) {
                // An AdhocException becomes a new TimeLineInfo that carries only the exception's
                // message. The client therefore gets a normal response body instead of an error
                // status.
                result = new TimeLineInfo();
                result.Message = timelineEx.Message;
            }
            return TimeLineInfoToGuid(result);
        }

        #endregion

        [HttpGet]
        [Route("{idWorkitem:int}/Assignees")]
        public List<int> GetWorkitemAssignees(int idWorkitem) {
            // Returns the integer ids of the work item's assignees. The route accepts only an
            // integer idWorkitem.
            return _caseResourceManager.GetWorkItemAssignees(idWorkitem);
        }

        [HttpGet]
        [Route("{idWorkitem:int}/ItemAssigneeWorkItem")]
        public List<ItemAssigneeWorkItem> GetWorkitemIdGuidAssignees(int idWorkitem) {
            // Returns assignee records of type ItemAssigneeWorkItem for the same work item.
            return _caseResourceManager.GetWorkItemIdGuidAssignees(idWorkitem);
        }

        #region Private Methods

        /// <summary>
        /// Builds the CaseResource shared by the save, update and delete endpoints. If the body has
        /// no "content" key, the whole body is treated as the content. Each attachment list
        /// defaults to empty when its key is absent. Dates in the content must use the format
        /// dd/MM/yyyy HH:mm:ss:fff.
        /// </summary>
        private static CaseResource CreateResource<T>(IDictionary<string, JToken> json) {
            var resource = new CaseResource();
            var content = json["content"] == null ? json.ToString() : json["content"].ToString();

            var attachmentsToAssociate = new List<Guid>();
            var attachmentsToDelete = new List<Guid>();

            if (json["attachmentsToCreate"] != null)
                attachmentsToAssociate = JsonConvert.DeserializeObject<List<Guid>>(json["attachmentsToCreate"].ToString());
            if (json["attachmentsToDelete"] != null)
                attachmentsToDelete = JsonConvert.DeserializeObject<List<Guid>>(json["attachmentsToDelete"].ToString());
            resource.AttachmentsToCreate = attachmentsToAssociate;
            resource.AttachmentsToDelete = attachmentsToDelete;

            //Deserializar el objeto interno
            string jsonUtc = content;
            // T is bound dynamically, so it must expose a settable Content property or a runtime
            // binder exception follows. It must also implement ICaseResource, or the cast below
            // throws.
            dynamic d = JsonConvert.DeserializeObject<T>(jsonUtc, new JsonConverter[] { new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeFormat = "dd/MM/yyyy HH:mm:ss:fff" } });
            // Keeps the raw content JSON on the resource alongside the deserialized fields.
            d.Content = content;

            resource.Content = (ICaseResource)d;
            return resource;
        }

        /// <summary>
        /// Maps each event's integer user id to a GUID. ToList forces every lookup here rather than
        /// during serialization. The Message is copied unchanged.
        /// </summary>
        private TimeLineInfoGuid TimeLineInfoToGuid(TimeLineInfo result) {
            return new TimeLineInfoGuid {
                Events = result.Events.Select(timeLineEvent => TimeLineEventGuid.Parse(timeLineEvent, id => _userManager.getUser(id).UserGuid)).ToList(),
                Message = result.Message
            };
        }

        /// <summary>
        /// Returns a copy of the body with content replaced by the id-based discussion. The
        /// original json is left unchanged.
        /// </summary>
        private JObject DiscussionFromGuidToId(JObject json) {
            var discussionGuid = JsonConvert.DeserializeObject<DiscussionGuid>(json["content"].ToString());
            var discussion = FromGuidToIdWithIdUser(discussionGuid);

            var jObject = JObject.Parse(json.ToString());
            jObject["content"] = JObject.Parse(JsonConvert.SerializeObject(discussion));
            return jObject;
        }

        private Discussion FromGuidToIdWithIdUser(DiscussionGuid content) {
            // Maps each user GUID in the discussion to its integer id through getUser.
            return Discussion.Parse(content, id => _userManager.getUser(id).Id);
        }

        /// <summary>
        /// Runs two checks in order. A case-level denial from the case handler gives 403, and a
        /// denial from the resource manager's own check gives 401.
        /// </summary>
        private void ValidateAccess(string caseNumber, ICredential credential) {
            if (!_caseHandlerFacade.HasAccessToCase(credential, caseNumber))
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            if (!_caseResourceManager.ValidateAccess(credential, caseNumber))
                throw new HttpResponseException(HttpStatusCode.Unauthorized);
        }

        #endregion
    }
}
