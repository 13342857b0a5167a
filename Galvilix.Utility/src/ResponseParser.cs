/*
 * Turns JSON replies from the online service into objects and hands single values out of them.
 * ResponseParser's string constructor deserializes the whole reply with Newtonsoft.Json into one
 * ServerResponse, whose public fields carry the JSON key names. The other classes are the nested
 * shapes those keys hold, such as share summaries, file digests, and inbox and outbox records with
 * their per-file slices. A reply that is empty or fails to parse leaves no ServerResponse, and
 * every getter then returns a default instead of reading a field. Most getters return the
 * deserialized field itself, so a caller gets the parser's own list or object, not a copy.
 * getSubscriptionObject goes the other way, turning Subscription objects into JSON without reading
 * any reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Galvilix.Utility
{
    /// <summary>
    /// One entry of the contacts array in a reply; getContactList hands these out in the list as
    /// deserialized.
    /// </summary>
    public class EmailContact
    {
        public String name;
        public String email;
    }

    /// <summary>
    /// A name and value pair from the conf array of a reply, handed out as a list by
    /// getServerConfigList.
    /// </summary>
    public class ServerConfig
    {
        public String name;
        public String value;
    }

    /// <summary>
    /// Goes out rather than in: getSubscriptionObject serializes a list of these into a JSON array
    /// whose objects carry owner_name and share_names.
    /// </summary>
    public class Subscription
    {
        public String owner_name;
        /// <summary>
        /// Starts as an empty list, so a subscription with no shares serializes as an empty JSON
        /// array rather than null.
        /// </summary>
        public System.Collections.ArrayList share_names = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Rating, tag and comment data for one file. It is filled directly from the file_digests array
    /// of a reply, or built by getFileDigest from the same-named top-level keys when the reply
    /// describes a single file.
    /// </summary>
    public class FileDigest
    {
        public String file_name;

        public String pathcode;

        public String caption;
        /// <summary>
        /// Counts and points stay as the strings the reply sent; nothing here converts them to
        /// numbers.
        /// </summary>
        public String view_count;
        public String average_points;
        public String vote_count;
        public String total_points;
        /// <summary>
        /// These lists have no initializer, so they are null whenever the reply leaves the key out.
        /// </summary>
        public List<FileRating> ratings;
        public List<FileTag> tags;
        public List<FileComment> comments;
    }

    /// <summary>
    /// One entry of a file's comments list; every field stays as sent and is null when its key is
    /// missing.
    /// </summary>
    public class FileComment
    {
        public String text;
        public String user_name;
        public String person_name;
        public String timestamp;
    }

    /// <summary>
    /// One entry of a file's ratings list; point stays a string, as sent.
    /// </summary>
    public class FileRating
    {
        public String point;
        public String user_name;
        public String person_name;
        public String timestamp;
    }

    /// <summary>
    /// One entry of a file's tags list, shaped like FileRating but carrying tag in place of point.
    /// </summary>
    public class FileTag
    {
        public String tag;
        public String user_name;
        public String person_name;
        public String timestamp;
    }

    /// <summary>
    /// Sharing summary information object
    /// </summary>
    public class ShareRecipient
    {
        /// <summary>
        /// Text fields start empty, so a recipient whose entry omits a key still yields
        /// String.Empty rather than null.
        /// </summary>
        public String user_name = String.Empty;
        public String person_name = String.Empty;
        public String share_name = String.Empty;
        public String share_owner = String.Empty;
        public int has_joined;
        public long join_time;
        public long invite_time;
        public String email = String.Empty;
        /// <summary>
        /// rId and shareId keep -1 when the reply omits them, which lets a caller tell an absent id
        /// from a real one.
        /// </summary>
        public int rId = -1;
        public long shareId = -1;
    }

    public class ShareDefaultValues
    {
        /// <summary>
        /// Fields of the defaults object of a reply, returned by getShareDefaultValues; both texts
        /// stay empty when the reply omits them.
        /// </summary>
        public String subject = String.Empty;
        public String message = String.Empty;

    }

    public class InboxDetail
    {
        /// <summary>
        /// One record of inbox_overview or inbox_details. The numeric keys land in int and UInt64
        /// fields, while the text keys start as String.Empty, except ert, which has no initializer.
        /// </summary>
        public UInt64 ct;
        public int c;
        public UInt64 s;
        public int uc;
        public UInt64 us;
        public int st;
        public UInt64 stm;
        public int dc;
        public UInt64 est;
        public String id = String.Empty;
        public String cid = String.Empty;
        public String ce = String.Empty;
        public String cn = String.Empty;
        public String d = String.Empty;
        public String ert;
        /// <summary>
        /// f nests a SendFile, whose d list holds SendFileDetail entries, each with its own sl list
        /// of SendFileSlice.
        /// </summary>
        public SendFile f;
    }

    public class CookieEntry
    {
        /// <summary>
        /// The cookie object of a reply, returned by GetCookieEntry. None of these fields has an
        /// initializer, so a missing key leaves the field null.
        /// </summary>
        public String lang;
        public String id;
        public String userName;
        public String key;
        public String skin;
        public String accessCode;
        public String emailAddress;
    }

    public class URLS
    {
        /// <summary>
        /// Fields of the urls object of a reply, handed out whole by GetURLS; each stays empty when
        /// its key is missing.
        /// </summary>
        public string ac_o = string.Empty;
        public string ac_d = string.Empty;
        public string ac_p = string.Empty;
        public string ac_s = string.Empty;
         public string bk_o = string.Empty;
         public string bk_u = string.Empty;
        public string sn_r = string.Empty;
        public string sn_s = string.Empty;
        public string fpwd = string.Empty;
        public string sh = string.Empty;
    }

    public class OutboxDetail
    {
        /// <summary>
        /// One record of outbox_overview or outbox_details. Its text fields have no initializers
        /// and stay null when missing, and ert is a UInt64 here but a String in InboxDetail.
        /// </summary>
        public String id;
        public UInt64 ct;
        public String d;
        public int c;
        public UInt64 s;
        public int uc;
        public UInt64 us;
        public int rc;
        public int drc;
        public UInt64 ert;
        public SendFile f;
        /// <summary>
        /// r nests a SendRecipient, whose d list holds SendRecipientDetail entries.
        /// </summary>
        public SendRecipient r;
    }

    /// <summary>
    /// Top of the outbox status tree: d holds OutboxRecipientStatus entries, and each of those
    /// holds FileStatus entries in its own d.
    /// </summary>
    public class  OutboxStatus{
        public String pid = String.Empty;
        public int m;
        public List<OutboxRecipientStatus> d;
    }


    /// <summary>
    /// Middle level of the outbox status tree; rid starts empty and d stays null when missing.
    /// </summary>
    public class OutboxRecipientStatus
    {
        public String rid = String.Empty;
        public int m;
        public List<FileStatus> d;
    }

    /// <summary>
    /// Top of the inbox status tree, shaped like OutboxStatus: d holds InboxFileStatus entries,
    /// each with FileStatus entries in its own d.
    /// </summary>
    public class InboxStatus
    {
        public String pid = String.Empty;
        public int m;
        public List<InboxFileStatus> d;
    }

    public class InboxFileStatus
    {
       public String rid = String.Empty;
        public int m;
       public List<FileStatus> d;
    }


    /// <summary>
    /// Leaf of both the inbox and the outbox status trees.
    /// </summary>
    public class FileStatus
    {
        public String fid = String.Empty;
        public int p;
        public int st;
        public UInt64 stm;
        public String sid = String.Empty;
    }

    /// <summary>
    /// Holds m next to a list d of SendFileDetail; d stays null when missing.
    /// </summary>
    public class SendFile
    {
        public int m;
       public List<SendFileDetail> d;

    }

    /// <summary>
    /// One file entry within a SendFile; sl holds its SendFileSlice entries.
    /// </summary>
    public class SendFileDetail
    {
        public String id;
        public String n;
        public int p;
        public UInt64 s;
        public String sum;
        public int c;
        public int st;
        public UInt64 ub;
        public UInt64 ue;

        public List<SendFileSlice> sl;
    }

    /// <summary>
    /// Carries the same p, s, st, ub and ue keys as SendFileDetail, with no list of its own; id and
    /// sum start empty.
    /// </summary>
    public class SendFileSlice
    {
        public int p;
        public UInt64 s;
        public int st;
        public UInt64 ub;
        public UInt64 ue;
        public string id  = String.Empty;
        public string sum  = String.Empty;
    }

    /// <summary>
    /// Holds m next to a list d of SendRecipientDetail entries, in the same layout as SendFile.
    /// </summary>
    public class SendRecipient
    {
        public int m;
        public List<SendRecipientDetail> d;
    }

    /// <summary>
    /// Text fields start empty and numeric ones at 0 when the reply omits them.
    /// </summary>
    public class SendRecipientDetail
    {
        public int st;
        public UInt64 stm;
        public int dc;
        public UInt64 est;
        public String id = String.Empty;
        public String uid = String.Empty;
        public String e = String.Empty;
        public String n = string.Empty;
    }

    /// <summary>
    /// Entry of the send array returned by getSendAccount; pid is a UInt32 field, unlike the string
    /// ids elsewhere.
    /// </summary>
    public class SendAccount
    {
       public UInt32 pid;
       public String pn;
       public int max;
       public int used;
    }

    /// <summary>
    /// One share as the reply describes it, used in the shares, share_list and summary arrays.
    /// Counts, sizes and flags are all strings. Counts and flags start at "0" and other text at
    /// String.Empty, so a reply that omits a key still leaves a usable value.
    /// </summary>
    public class ShareSummary : IExtendedPanelKey
    {
        private String mUniqueName;

        /// <summary>
        /// globally unique id assigned by galvilix service to this share
        /// </summary>
        public string share_guid;

        /// <summary>
        /// UserName as email address of the account holder who created the share.
        /// </summary>
        public string share_owner;

        /// <summary>
        /// UserName in email form of the account holder to which this
        /// share summary object belongs
        /// </summary>
        public string user_name;
        public string share_name;
        public string total_count;
        public string total_size;
        public string image_count;
        public string image_size;
        public string video_size;
        public string video_count;
        public string subscriber_count;
        public string viewer_count;
        public string rss_url;
        public string pic_url;
        public string pic_update_date;
       
        public string display_text;

        /// <summary>
        /// 0 = invite only,
        /// 1 = anyone can bank and view
        /// </summary>
        public string is_public;

        /// <summary>
        /// 0 = display for reference only
        /// 1 = write access, every subscriber can upload
        /// </summary>
        public string share_perm;

        /// <summary>
        /// URL to the browser interface
        /// </summary>
        public string gallery_url;

        public string news_topic;
        public string news_url;
        public string description;

        /// <summary>
        /// subject line of the email
        /// </summary>
        public string subject;

        /// <summary>
        /// email message sent to the recipients of the invite.  Does not include
        /// the signature nor the list of shared folder urls.
        /// </summary>
        public string message;

        public string timestamp;

        public string can_upload;
        public string preview_thumb_urls;
        public string creator_email;
        public string auto_join;
        public string has_joined;
        public string filter_type;
        public string is_invited;
        public string filter_text;
        public string icon_url;
        /// <summary>
        /// recipients has no initializer and neither constructor sets it, so it stays null unless
        /// the reply or a caller fills it.
        /// </summary>
        public List<ShareRecipient> recipients;
        private int mDegree;

        /// <summary>
        /// Plain wrapper over the private mUniqueName, which both constructors start as
        /// String.Empty.
        /// </summary>
        public string UniqueName
        {
            get
            {
                return mUniqueName;
            }
            set
            {
                mUniqueName = value;
            }
        }

        /// <summary>
        /// Gives every text field a non-null start: counts, sizes and the four flag fields become
        /// "0", share_guid the text of Guid.Empty, and everything else String.Empty.
        /// Newtonsoft.Json uses this constructor before filling keys, so these are the values of
        /// any key the reply omits.
        /// </summary>
        public ShareSummary()
        {
            mUniqueName = String.Empty;
            share_guid = Guid.Empty.ToString();
            share_owner = String.Empty;
            user_name = String.Empty;
            share_name = String.Empty;
            total_count = "0";
            total_size = "0";
            image_count = "0";
            image_size = "0";
            video_size = "0";
            video_count = "0";
            subscriber_count = "0";
            viewer_count = "0";
            rss_url = String.Empty;
            pic_url = String.Empty;
            pic_update_date = String.Empty;
            display_text = String.Empty;
            is_public = String.Empty;
            share_perm = String.Empty;
            gallery_url = String.Empty;
            news_topic = String.Empty;
            news_url = String.Empty;
            description = String.Empty;
            subject = String.Empty;
            message = String.Empty;
            timestamp = String.Empty;
            can_upload = String.Empty;
            preview_thumb_urls = String.Empty;
            creator_email = String.Empty;
            auto_join = "0";
            has_joined = "0";
            filter_type = "0";
            is_invited = "0";
            filter_text = String.Empty;
            icon_url = String.Empty;
        }

        /// <summary>
        /// Uses the same starting values as the parameterless constructor, then names the share and
        /// makes the owner both share_owner and user_name. Example: new ShareSummary("Trip",
        /// "owner1") gives share_name "Trip", share_owner and user_name "owner1", and all counts
        /// "0".
        /// </summary>
        public ShareSummary(string shareName, string shareOwner)
        {
            mUniqueName = String.Empty;
            share_guid = Guid.Empty.ToString();
            share_owner = String.Empty;
            user_name = String.Empty;
            share_name = String.Empty;
            total_count = "0";
            total_size = "0";
            image_count = "0";
            image_size = "0";
            video_size = "0";
            video_count = "0";
            subscriber_count = "0";
            viewer_count = "0";
            rss_url = String.Empty;
            pic_url = String.Empty;
            pic_update_date = string.Empty;
            display_text = String.Empty;
            is_public = String.Empty;
            share_perm = String.Empty;
            gallery_url = String.Empty;
            news_topic = String.Empty;
            news_url = String.Empty;
            description = String.Empty;
            subject = String.Empty;
            message = String.Empty;
            timestamp = String.Empty;
            can_upload = String.Empty;
            preview_thumb_urls = String.Empty;
            creator_email = String.Empty;
            auto_join = "0";
            has_joined = "0";
            filter_type = "0";
            is_invited = "0";
            filter_text = string.Empty;
            icon_url = string.Empty;

            // Assigned after the defaults, so a null argument leaves its field null rather than
            // empty.
            share_name = shareName;
            share_owner = shareOwner;
            user_name = shareOwner;
        }

        /// <summary>
        /// Wraps mDegree, which starts at 0 because neither constructor sets it.
        /// </summary>
        public int Degree
        {
            get
            {
                return mDegree;
            }
            set
            {
                mDegree = value;
            }
        }
    }

    /// <summary>
    /// To contain the details of a share along with recipients
    /// </summary>
    public class ShareDetails
    {
        /// <summary>
        /// recipients is a plain string array with no initializer, so it is null when the reply
        /// omits it; the other fields start empty.
        /// </summary>
        public String[] recipients;
        public String stat = String.Empty;
        public String share_subject = String.Empty;
        public String share_message = String.Empty;
        public string description = string.Empty;
        public string is_public = string.Empty;
        public string share_perm = string.Empty;
        public string plan_guid = string.Empty;
        public string plan_rules = string.Empty;
        public string plan_def = string.Empty;
    }

    public class FaceBookFriend
    {
        /// <summary>
        /// One entry of facebook_friends; all three fields are null when missing.
        /// </summary>
        public string first_name;
        public string last_name;
        public string uid;

    }

    /// <summary>
    /// One backup plan in the list the online service keeps for the user.
    /// </summary>
    public class BackupSummary
    {
        /// <summary>
        /// The only field of a backups entry; it stays empty when the entry has no backup_name.
        /// </summary>
        public String backup_name = String.Empty;
    }

    /// <summary>
    /// One file of an online backup plan.
    /// </summary>
    public class FileList
    {
        /// <summary>
        /// The only field of a file_list entry; it stays empty when the entry has no
        /// file_full_path.
        /// </summary>
        public String file_full_path = String.Empty;
    }

    /// <summary>
    /// Represents Server Response Object
    /// </summary>
    public class ServerResponse
    {
        /// <summary>
        /// One flat shape serves every reply the service sends: each reply fills only the keys it
        /// carries, and every other field keeps its initializer. stat feeds isValidStatus.
        /// </summary>
        public string stat = String.Empty;
        public string msg = String.Empty;
        public string code = String.Empty;
        public string suggested_name = String.Empty;
        /// <summary>
        /// Lists with an initializer, like this one, are empty rather than null when the key is
        /// missing; a key sent as JSON null still replaces them with null.
        /// </summary>
        public List<EmailContact> contacts = new List<EmailContact>();
        public CookieEntry cookie;
        public URLS urls;
        public String[] user_names;
        public String[] emails;
        /// <summary>
        /// ct, st and ut are unsigned, so a missing key reads as 0, and their getters cannot tell 0
        /// from absent.
        /// </summary>
        public ulong ct;
        public ulong st;
        public ulong ut;
        /// <summary>
        /// m has no initializer and reads as 0 when missing; getMore returns it as is.
        /// </summary>
        public int m;
        public String[] reserved_words;
        public String[] members;

        public String user_name = String.Empty;
        public String key = String.Empty;
        public String name = String.Empty;
        public String verified = String.Empty;

        public List<ServerConfig> conf = new List<ServerConfig>();

        public String oauth_token = String.Empty;
        public String oauth_token_secret = String.Empty;
        public String consumer_key = String.Empty;
        public String consumer_secret = String.Empty;
        public String facebook_login_url = String.Empty;
        public String facebook_album_id = String.Empty;
        public string first_name = String.Empty;
        public string last_name = String.Empty;
        public string pic_url = String.Empty;

        public List<FaceBookFriend> facebook_friends = new List<FaceBookFriend>();

        /// <summary>
        /// shares, share_list and summary are three separate keys holding ShareSummary arrays.
        /// getMyShares reads shares, getShareSummary and getShareList read share_list, and
        /// getShareInfo reads summary. Only shares lacks an initializer and can be null when
        /// absent.
        /// </summary>
        public List<ShareSummary> shares;

        public List<ShareSummary> share_list = new List<ShareSummary>();
        public List<ShareSummary> summary = new List<ShareSummary>();

        /// <summary>
        /// No initializer, so getFileDigest(true) hands back null when file_digests is missing.
        /// </summary>
        public List<FileDigest> file_digests;
        public System.Collections.ArrayList news_topics = new System.Collections.ArrayList();

        public String serial_number = String.Empty;
        public String max_storage = string.Empty;
        public String available_storage = string.Empty;
        public ShareDetails share_details;
        public ShareDefaultValues defaults;
        public String[] creators;
        public List<ShareRecipient> recipients;
        public String start_index = string.Empty;
        // online backup plans and their files
        public List<BackupSummary> backups = new List<BackupSummary>();
        public List<FileList> file_list = new List<FileList>();
        /// <summary>
        /// total_count starts at "0" but file_count starts empty, so getTotalCount and GetFileCount
        /// give different defaults when their key is missing from a parsed reply.
        /// </summary>
        public String total_count = "0";
        public String plan_readme = String.Empty;
        public String plan_rules = String.Empty;
        public String plan_jim = String.Empty;
        public String s3_file_url = String.Empty;
        public String s3_meta_url = String.Empty;
        public String s3_sqlite_url = String.Empty;
        public String x_amz_acl = String.Empty;
        public String file_count = string.Empty;
        /// <summary>
        /// pic_update_date is a long here but a string in ShareSummary; getPicUpdateDate passes on
        /// only positive values.
        /// </summary>
        public long pic_update_date;

        /// <summary>
        /// These top-level file keys feed getFileDigest(false), which copies them into one
        /// FileDigest.
        /// </summary>
        public String file_name = string.Empty;
        public string pathcode = string.Empty;

        public string caption = string.Empty;
        public string view_count = string.Empty;
        public string average_points = string.Empty;
        public string vote_count = string.Empty;
        public string total_points = string.Empty;
        public String timestamp = String.Empty;
        public String status_timestamp = String.Empty;

        /// <summary>
        /// No initializer; these are null when missing, and getFileDigest(false) copies the null
        /// through.
        /// </summary>
        public List<FileRating> ratings;
        public List<FileTag> tags;
        public List<FileComment> comments;
        public String result = String.Empty;
        public String id = String.Empty;
         public String fid = String.Empty;
         public String sid = String.Empty;

        /// <summary>
        /// None of the inbox, outbox and send lists has an initializer, so their getters return
        /// null when the key is absent.
        /// </summary>
        public List<InboxDetail> inbox_overview;
        public List<OutboxDetail> outbox_overview;
        public List<OutboxDetail> outbox_details;
        public List<InboxDetail> inbox_details;
        public List<InboxStatus> inbox_status;
        public List<OutboxStatus> outbox_status;
        public List<SendAccount> send;

        /// <summary>
        /// A missing cost or bal reads as 0, the same value getCost and getBal return when there is
        /// no reply.
        /// </summary>
        public int cost;
        public int bal;

        /// <summary>
        /// ClientUrl is matched to its key by name; Newtonsoft.Json falls back to a
        /// case-insensitive match by default, so a key spelled clientUrl also fills it.
        /// </summary>
        public List<UrlMetadata> ClientUrl = new List<UrlMetadata>();

        /// <summary>
        /// Read by GetDomainName, which turns null into String.Empty.
        /// </summary>
        public String d = String.Empty;

        /// <summary>
        /// Both flags stay as the strings the reply sent; nothing here turns them into booleans.
        /// </summary>
        public String show_account_creation = String.Empty;
        public String show_account_prompt_for_free_trials_only = String.Empty;
    }

    public class UrlMetadata
    {
        /// <summary>
        /// One ClientUrl entry; Enable and Type stay as text, and all three start empty.
        /// </summary>
        public string Url = string.Empty;
        public string Enable = string.Empty;
        public string Type = string.Empty;
    }

    /// <summary>
    /// Parses the server response
    /// </summary>
    public class ResponseParser
    {
        #region Private Fields

        /// <summary>
        /// Null when no reply was given, the reply was empty, or parsing failed, so every public
        /// method that reads the reply tests it for null first. It is assigned only in the
        /// constructors.
        /// </summary>
        private ServerResponse mServResponse;

        //To Hold User Friendly Server Response Message
        private String mServMessage;

        #endregion Private Fields

        #region Constructor
        /// <summary>
        /// Initialize the instance members
        /// </summary>
        public ResponseParser()
        {
            // Leaves no reply, so every getter returns its default. An instance built this way
            // still serves getSubscriptionObject, which does not read the reply.
            mServMessage = String.Empty;
            mServResponse = null;
        }

        /// <summary>
        /// Parse the Raw JSON Object to a C# class
        /// </summary>
        /// <param name="response">Raw Server JSON object</param>
        public ResponseParser(String response)
        {
            // Any exception from deserializing, such as malformed JSON, is caught, so the
            // constructor does not throw; the parser then behaves as if the reply were empty.
            try
            {
                // Null or empty input skips Newtonsoft.Json entirely.
                if (String.IsNullOrEmpty(response))
                {
                    mServResponse = null;
                }
                else
                {
                    DBG.VERBOSE("Parsing server response using JSON class");
                    // The whole reply becomes one ServerResponse. The as cast gives null rather
                    // than throwing if the result is not one, and a bare JSON null also yields
                    // null here.
                    mServResponse = JsonConvert.DeserializeObject(response, typeof(ServerResponse)) as ServerResponse;
                }
            }
            catch (Exception e)
            {
                // Logs the failure and the exception text, then clears the response so the getters
                // fall back to their defaults.
                DBG.ERROR("Parsing the JSON object failed.");
                DBG.ERROR(e.ToString());
                mServResponse = null;
            }
        }
        #endregion Constructor

        #region Public Method
        /// <summary>
        /// Gets this response object status
        /// </summary>
        /// <returns>true if OK or false</returns>
        public bool isValidStatus()
        {
            // Only the exact, case-sensitive text "ok" gives true. "failed", any other value, a
            // missing stat (which stays String.Empty) and an absent reply all give false; the
            // failed branch keeps the false already set.
            bool ret = false;

            if (mServResponse != null)
            {
                if (mServResponse.stat == "ok")
                {
                    ret = true;
                }
                else if (mServResponse.stat == "failed")
                {
                    ret = false;
                }
            }

            return ret;
        }

        public bool isVerified()
        {
            // verified must be exactly the text "true"; "True" or a missing key gives false.
            bool ret = false;
            if (mServResponse != null && mServResponse.verified == "true")
            {
                ret = true;
            }
            return ret;
        }

        public string getResult()
        {
            // Returns result without testing it for empty, so a key sent as JSON null comes back
            // as null.
            string strResult = string.Empty;

            if (mServResponse != null)
            {
                strResult = mServResponse.result;
            }

            return strResult;
        }

        /// <summary>
        /// Gets the secret key object of the json response
        /// </summary>
        /// <returns>true if response key is not empty else false</returns>
        public bool isKey()
        {
            // Compares by value with String.Empty: a missing key keeps its initializer and gives
            // false, while a key sent as JSON null is not equal to String.Empty and gives true.
            bool ret = false;

            if (mServResponse != null)
            {
                if (mServResponse.key != String.Empty)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the code object of the json response
        /// </summary>
        /// <returns>true if response code is not empty else false</returns>
        public bool isCode()
        {
            // The same test as isKey, applied to code; getCode returns the text itself.
            bool ret = false;

            if (mServResponse != null)
            {
                if (mServResponse.code != String.Empty)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the message object of the json response
        /// </summary>
        /// <returns>This message as string</returns>
        public String getMessage()
        {
            // Falls back to String.Empty when there is no reply or msg is empty.
            string ret = string.Empty;

            if (mServResponse != null && mServResponse.msg != String.Empty)
            {
                ret = mServResponse.msg;
            }

            return ret;
        }

        public String getSuggestedName()
        {
            // Follows the same rule as getMessage, applied to suggested_name.
            string ret = string.Empty;

            if (mServResponse != null && mServResponse.suggested_name != String.Empty)
            {
                ret = mServResponse.suggested_name;
            }

            return ret;
        }

        /// <summary>
        /// Gets the code object of the json response
        /// </summary>
        /// <returns>This code as string</returns>
        public String getCode()
        {
            string ret = string.Empty;
            if (mServResponse != null && mServResponse.code != String.Empty)
            {
                ret = mServResponse.code;
            }

            return ret;
        }

        /// <summary>
        /// Gets the key object of the json response
        /// </summary>
        /// <returns>This key as string</returns>
        public String getSecretKey()
        {
            string ret = string.Empty;

            if (mServResponse != null && mServResponse.key != String.Empty)
            {
                ret = mServResponse.key;
            }

            return ret;
        }

        /// <summary>
        /// Gets the rss urls of the shares in the json response
        /// </summary>
        /// <returns>Array of rss urls</returns>
        public string[] getShareList()
        {
            // Reads share_list, skips entries that are null or whose rss_url is empty, joins the
            // rest with commas and splits them again. Returns null when there is no reply or
            // share_list is null.
            List<ShareSummary> shareList = new List<ShareSummary>();
            StringBuilder strbldr = new StringBuilder();
            String url = string.Empty;
            string[] strArr = null;

            if (mServResponse != null && mServResponse.share_list != null)
            {
                shareList = mServResponse.share_list;

                if (shareList != null)
                {
                    foreach (ShareSummary obj in shareList)
                    {
                        // Entries that are null or have an empty rss_url add nothing.
                        if (obj != null && obj.rss_url != String.Empty)
                        {
                            url = obj.rss_url;
                            // Each url is followed by a comma that is stripped below.
                            strbldr.Append(url + ",");
                        }
                    }

                    // Trim drops commas at both ends and Replace folds each pair of commas into
                    // one. Example: urls "a", null, "b" give "a,,b," (a null rss_url passes the
                    // empty test and adds only its comma), then "a,,b" after Trim and "a,b" after
                    // Replace, so Split yields two entries.
                    String str = strbldr.ToString().Trim(new char[] { ',' }).Replace(",,", ",");

                    // With no usable url the string is empty, and Split returns a one-element
                    // array holding String.Empty, not an empty array. A url that itself contains a
                    // comma comes back as separate pieces.
                    strArr = str.Split(new char[] { ',' });

                }
            }

            return strArr;
        }

        /// <summary>
        /// ShareAPI picks the source. True returns the file_digests list as deserialized, which may
        /// be null; false builds a one-item list from the top-level file keys. With no reply, both
        /// give an empty list.
        /// </summary>
        public List<FileDigest> getFileDigest(bool ShareAPI)
        {
            List<FileDigest> files = new List<FileDigest>();
            if (mServResponse != null)
            {
                if (ShareAPI)
                {
                    files = mServResponse.file_digests;
                }
                else//single digest
                {
                    FileDigest FD = new FileDigest();
                    files.Add(FD);

                    // The new FileDigest takes the reply's own tag, rating and comment lists by
                    // reference, not as copies.
                    files[0].file_name = mServResponse.file_name;
                    files[0].pathcode = mServResponse.pathcode;
                    files[0].caption = mServResponse.caption;
                    files[0].view_count = mServResponse.view_count;
                    files[0].average_points = mServResponse.average_points;
                    files[0].vote_count = mServResponse.vote_count;
                    files[0].total_points = mServResponse.total_points;
                    files[0].tags = mServResponse.tags;
                    files[0].ratings = mServResponse.ratings;
                    files[0].comments = mServResponse.comments;
                }
            }
            return files;
        }

        public List<EmailContact> getContactList()
        {
            // Returns the reply's own contacts list, so a caller that changes it changes what
            // later calls see. A fresh empty list is returned only when there is no reply or
            // contacts is null.
            List<EmailContact> contacts = new List<EmailContact>();

            if (mServResponse != null && mServResponse.contacts != null)
            {
                contacts = mServResponse.contacts;
            }

            return contacts;
        }

        public CookieEntry GetCookieEntry()
        {
            // Returns null, not an empty object, when there is no reply or no cookie, so callers
            // must test for it.
            CookieEntry obj = null;
            if (mServResponse != null && mServResponse.cookie != null)
            {
                obj = mServResponse.cookie;
            }
            return obj;
        }

        public URLS GetURLS()
        {
            // Returns null when there is no reply or no urls object, in the same way as
            // GetCookieEntry.
            URLS obj = null;
            if (mServResponse != null && mServResponse.urls != null)
            {
                obj = mServResponse.urls;
            }
            return obj;
        }

        public List<UrlMetadata> GetClientURLS()
        {
            // Null only when there is no reply or the key was sent as JSON null, since ClientUrl
            // otherwise starts as an empty list.
            List<UrlMetadata> obj = null;
            if (mServResponse != null && mServResponse.ClientUrl != null)
            {
                obj = mServResponse.ClientUrl;
            }
            return obj;
        }



        public String GetDomainName()
        {
            // IsNullOrEmpty turns both a null and an empty d into String.Empty.
            String ret = String.Empty;
            if (mServResponse != null && !String.IsNullOrEmpty(mServResponse.d))
            {
                ret = mServResponse.d;
            }
            return ret;
        }

        public List<ServerConfig> getServerConfigList()
        {
            // Returns the reply's conf list, or a fresh empty list when there is no reply or the
            // key was sent as null.
            List<ServerConfig> config = new List<ServerConfig>();

            if (mServResponse != null && mServResponse.conf != null)
            {
                config = mServResponse.conf;
            }

            return config;
        }

        public String[] getReservedWords()
        {
            // This and the other string-array getters return null rather than an empty array when
            // the key is missing.
            String[] reservedWords = null;

            if (mServResponse != null && mServResponse.reserved_words != null)
            {
                reservedWords = mServResponse.reserved_words;
            }

            return reservedWords;
        }

        public String[] getCreators()
        {
            String[] list = null;

            if (mServResponse != null && mServResponse.creators != null)
            {
                list = mServResponse.creators;
            }

            return list;
        }

        public String[] getMembers()
        {
            String[] members = null;

            if (mServResponse != null && mServResponse.members != null)
            {
                members = mServResponse.members;
            }

            return members;
        }

        public System.Collections.ArrayList getNewsTopics()
        {
            // news_topics is an untyped ArrayList holding whatever Newtonsoft.Json made of the
            // JSON values; it is empty when the key is missing.
            System.Collections.ArrayList topics = new System.Collections.ArrayList();

            if (mServResponse != null && mServResponse.news_topics != null)
            {
                topics = mServResponse.news_topics;
            }

            return topics;
        }

        public String[] getEmails()
        {
            String[] emails = null;

            if (mServResponse != null && mServResponse.emails != null)
            {
                emails = mServResponse.emails;
            }

            return emails;
        }

        public String getPicURL()
        {
            // A missing pic_url keeps its String.Empty initializer and comes back as String.Empty.
            String picURL = String.Empty;

            if (mServResponse != null && mServResponse.pic_url != String.Empty)
            {
                picURL = mServResponse.pic_url;
            }

            return picURL;
        }

        public long getPicUpdateDate()
        {
            // Zero and negative values both come out as 0.
            long picUpdateDate = 0;

            if (mServResponse != null && mServResponse.pic_update_date > 0)
            {
                picUpdateDate = mServResponse.pic_update_date;
            }

            return picUpdateDate;
        }


        /// <summary>
        /// Returns the OAuth Token
        /// </summary>
        /// <returns>Token as String</returns>
        public String getOAuthToken()
        {
            // The four OAuth and consumer getters share one rule: String.Empty when there is no
            // reply or the field is empty, and the sent text otherwise.
            String token = String.Empty;

            if (mServResponse != null && mServResponse.oauth_token != String.Empty)
            {
                token = mServResponse.oauth_token;
            }

            return token;
        }

        /// <summary>
        /// Returns he OAuth Token Secret
        /// </summary>
        /// <returns>Token Secret as String</returns>
        public String getOAuthTokenSecret()
        {
            String tokenSecret = String.Empty;

            if (mServResponse != null && mServResponse.oauth_token_secret != String.Empty)
            {
                tokenSecret = mServResponse.oauth_token_secret;
            }

            return tokenSecret;
        }

        /// <summary>
        /// Returns the ConsumerKey
        /// </summary>
        /// <returns>Consumer Key String</returns>
        public String getConsumerKey()
        {
            String key = String.Empty;

            if (mServResponse != null && mServResponse.consumer_key != String.Empty)
            {
                key = mServResponse.consumer_key;
            }

            return key;
        }

        /// <summary>
        /// Returns the Consumer Secret
        /// </summary>
        /// <returns>Comsumer Secret String</returns>
        public String getConsumerSecret()
        {
            String secret = String.Empty;

            if (mServResponse != null && mServResponse.consumer_secret != String.Empty)
            {
                secret = mServResponse.consumer_secret;
            }

            return secret;
        }




        /// <summary>
        /// To get facebook login url
        /// </summary>
        /// <returns>facedbook login url</returns>
        public string getFaceBookLoginUrl()
        {
            string url = string.Empty;
            // Tests for null as well as empty, so, unlike the OAuth getters, a key sent as JSON
            // null also comes back as String.Empty.
            if (mServResponse != null && mServResponse.facebook_login_url != null && mServResponse.facebook_login_url != string.Empty)
            {
                url = mServResponse.facebook_login_url;
            }
            return url;
        }

        /// <summary>
        /// To get facebook album id
        /// </summary>
        /// <returns>Album id</returns>
        public string getFaceBookAlbumId()
        {
            string id = string.Empty;
            if (mServResponse != null && mServResponse.facebook_album_id != null && mServResponse.facebook_album_id != string.Empty)
            {
                id = mServResponse.facebook_album_id;
            }
            return id;
        }

        /// <summary>
        /// Returns the User Name as in the Account object
        /// </summary>
        /// <returns>User name string as in the account object</returns>
        public String[] getUserNames()
        {
            // Returns null rather than an empty array when user_names is missing.
            String[] userNames = null;

            if (mServResponse != null && mServResponse.user_names != null)
            {
                userNames = mServResponse.user_names;
            }

            return userNames;
        }

        /// <summary>
        /// To get name of the user
        /// </summary>
        /// <returns>username in string</returns>
        public String getUserName()
        {
            String user_name = String.Empty;

            if (mServResponse != null && mServResponse.user_name != string.Empty)
            {
                user_name = mServResponse.user_name;
            }

            return user_name;
        }

        /// <summary>
        /// To get the fname of the user
        /// </summary>
        /// <returns>user first name in string</returns>
        public String getUserFirstName()
        {
            String first_name = string.Empty;

            // Tests for null and empty, so only non-empty text is passed on; getUserLastName
            // follows the same rule.
            if (mServResponse != null && mServResponse.first_name != null && mServResponse.first_name != string.Empty)
            {
                first_name = mServResponse.first_name;
            }

            return first_name;
        }

        /// <summary>
        /// To get the lname of the user
        /// </summary>
        /// <returns>userlast name in string</returns>
        public String getUserLastName()
        {
            String last_name = string.Empty;

            if (mServResponse != null && mServResponse.last_name != null && mServResponse.last_name != string.Empty)
            {
                last_name = mServResponse.last_name;
            }

            return last_name;
        }

        /// <summary>
        /// returns the facebook friends json object
        /// </summary>
        /// <returns></returns>
        public List<FaceBookFriend> getFaceBookFriendsList()
        {
            // Returns the reply's own facebook_friends list, or a fresh empty one when there is no
            // reply.
            List<FaceBookFriend> friends = new List<FaceBookFriend>();

            if (mServResponse != null && mServResponse.facebook_friends != null)
            {
                friends = mServResponse.facebook_friends;
            }

            return friends;
        }

        /// <summary>
        /// Gets the share summary object of this response
        /// </summary>
        /// <returns>Share object</returns>
        public List<ShareSummary> getShareSummary()
        {
            // Reads share_list, the same list getShareList draws its urls from; getShareInfo reads
            // summary instead.
            List<ShareSummary> share = new List<ShareSummary>();

            if (mServResponse != null && mServResponse.share_list != null)
            {
                share = mServResponse.share_list;
            }

            return share;
        }

        /// <summary>
        /// Gets the share object of this response
        /// </summary>
        /// <returns>Share object</returns>
        public List<ShareSummary> getShareInfo()
        {
            List<ShareSummary> share = new List<ShareSummary>();

            if (mServResponse != null && mServResponse.summary != null)
            {
                share = mServResponse.summary;
            }

            return share;
        }

        public List<ShareRecipient> getShareRecipients()
        {
            // recipients has no initializer in ServerResponse, so a reply without it gives the
            // fresh empty list here.
            List<ShareRecipient> share = new List<ShareRecipient>();

            if (mServResponse != null && mServResponse.recipients != null)
            {
                share = mServResponse.recipients;
            }

            return share;
        }

        /// <summary>
        /// returns a JSON string that corresponds to the passed list of Subscription objects
        /// </summary>
        /// <param name="subs">list of subscription objects</param>
        /// <returns>JSON string</returns>
        public string getSubscriptionObject(List<Subscription> subs)
        {
            // Does not touch the parsed reply. Example: one Subscription with owner_name "owner1"
            // and share_names holding "Trip" serializes as
            // [{"owner_name":"owner1","share_names":["Trip"]}]. A null list gives String.Empty,
            // and so does a failure, which is logged.
            string ret = string.Empty;
            if (subs != null)
            {
                try
                {
                    DBG.VERBOSE("Constructing JSON object for subscription api");

                    ret = JsonConvert.SerializeObject(subs);
                }
                catch (Exception e)
                {
                    DBG.ERROR("Constructing JSON object failed.");
                    DBG.ERROR(e.ToString());
                }
            }

            return ret;
        }

        /// <summary>
        /// To get the serial number
        /// </summary>
        /// <returns>serial number as string</returns>
        /// <summary>
        /// Whether the client offers to create an online account ("true"/"false"; empty if the
        /// reply does not say).
        /// </summary>
        public string GetShowAccountCreation()
        {
            // Returns the field as stored, so a missing key gives String.Empty and a key sent as
            // JSON null gives null.
            return mServResponse == null ? String.Empty : mServResponse.show_account_creation;
        }

        /// <summary>
        /// Whether the client asks for an online account only in free trials.
        /// </summary>
        public string GetShowAccountPromptForFreeTrialsOnly()
        {
            return mServResponse == null ? String.Empty : mServResponse.show_account_prompt_for_free_trials_only;
        }

        public string getSerialNumber()
        {
            string serial = String.Empty;
            // IsNullOrEmpty treats null and empty alike, so both give String.Empty.
            if (mServResponse != null && !String.IsNullOrEmpty(mServResponse.serial_number))
            {
                serial = mServResponse.serial_number;
            }
            return serial;
        }

        /// <summary>
        /// To get maximum device storage
        /// </summary>
        /// <returns>max storage as string</returns>
        public string getMaxStorage()
        {
            // Defaults to the text "0" rather than String.Empty, so a caller parsing it as a
            // number gets zero when the key is missing or empty.
            string max = "0";
            if (mServResponse != null && !String.IsNullOrEmpty(mServResponse.max_storage))
            {
                max = mServResponse.max_storage;
            }
            return max;
        }
        /// <summary>
        /// To get available device storage
        /// </summary>
        /// <returns>available storage as string</returns>
        public string getAvaliableStorage()
        {
            string avail = "0";
            if (mServResponse != null && !String.IsNullOrEmpty(mServResponse.available_storage))
            {
                avail = mServResponse.available_storage;
            }
            return avail;
        }

        /// <summary>
        /// Gets the share details object of the json response
        /// </summary>
        /// <returns>Share details object</returns>
        public ShareDetails getShareDetails()
        {
            // Returns null when there is no reply or no share_details object.
            ShareDetails share = null;
            if (mServResponse != null && mServResponse.share_details != null)
            {
                share = mServResponse.share_details;
            }
            return share;
        }

        /// <summary>
        /// Gets the My Shares object of the json response
        /// </summary>
        /// <returns>List of shares</returns>
        public List<ShareSummary> getMyShares()
        {
            // Returns null when shares is missing, unlike getShareSummary and getShareInfo, which
            // hand back an empty list.
            List<ShareSummary> mShares = null;
            if (mServResponse != null && mServResponse.shares != null)
            {
                mShares = mServResponse.shares;
            }
            return mShares;
        }

        public ShareDefaultValues getShareDefaultValues()
        {
            ShareDefaultValues def = null;
            if (mServResponse != null && mServResponse.defaults != null)
            {
                def = mServResponse.defaults;
            }
            return def;
        }

        public String getStatusTimeStamp()
        {
            String ret = string.Empty;

            // Tests only against String.Empty, whereas getTimestamp uses IsNullOrEmpty and so also
            // maps null to String.Empty.
            if (mServResponse != null && mServResponse.status_timestamp != String.Empty)
            {
                ret = mServResponse.status_timestamp;
            }

            return ret;
        }

        public string getTimestamp()
        {
            string time = String.Empty;

            if (mServResponse != null && !String.IsNullOrEmpty(mServResponse.timestamp))
            {
                time = mServResponse.timestamp;
            }

            return time;
        }

        /// <summary>
        /// Gets the id string
        /// </summary>
        /// <returns></returns>
        public String getId()
        {
            // Tests only for null, so an empty id comes back as String.Empty either way; getFid
            // and getSid follow the same rule.
            string id = string.Empty;
            if (mServResponse != null && mServResponse.id != null)
            {
                id = mServResponse.id;
            }
            return id;
        }

        /// <summary>
        /// Gets the fid string
        /// </summary>
        /// <returns></returns>
        public String getFid()
        {
            string fid = string.Empty;
            if (mServResponse != null && mServResponse.fid != null)
            {
                fid = mServResponse.fid;
            }
            return fid;
        }

        /// <summary>
        /// Gets the sid string
        /// </summary>
        /// <returns></returns>
        public String getSid()
        {
            string sid = string.Empty;
            if (mServResponse != null && mServResponse.sid != null)
            {
                sid = mServResponse.sid;
            }
            return sid;
        }

        /// <summary>
        /// Gets the ct unsigned long
        /// </summary>
        /// <returns></returns>
        public UInt64 getCt()
        {
            // A zero field and an absent reply both give 0; getSt and getUt follow the same
            // pattern.
            ulong ct = 0;
            if (mServResponse != null && mServResponse.ct != 0)
            {
                ct = mServResponse.ct;
            }
            return ct;
        }

        public UInt64 getSt()
        {
            ulong st = 0;
            if (mServResponse != null && mServResponse.st != 0)
            {
                st = mServResponse.st;
            }
            return st;
        }

        public UInt64 getUt()
        {
            ulong ut = 0;
            if (mServResponse != null && mServResponse.ut != 0)
            {
                ut = mServResponse.ut;
            }
            return ut;
        }

        /// <summary>
        /// Gets the inbox overview
        /// </summary>
        /// <returns></returns>
       
        public List<InboxDetail> getInboxOverview()
        {
            // Returns null when there is no reply or no inbox_overview.
            List<InboxDetail> overview = null;
              if (mServResponse != null && mServResponse != null)
                 {
                     if (mServResponse.inbox_overview != null)
                    {
                        overview = mServResponse.inbox_overview;
                    }
                }
            return overview;
        }

        /// <summary>
        /// Gets the outbox overview
        /// </summary>
        /// <returns></returns>
        public List<OutboxDetail> getOutboxOverview()
        {
            List<OutboxDetail> overview = null;
            if (mServResponse != null && mServResponse.outbox_overview != null)
            {
                overview = mServResponse.outbox_overview;
            }
            return overview;
        }

        /// <summary>
        /// Gets the outbox details
        /// </summary>
        /// <returns></returns>
        public List<OutboxDetail> getOutboxDetails()
        {
            List<OutboxDetail> details = null;
            if (mServResponse != null && mServResponse.outbox_details != null)
            {
                details = mServResponse.outbox_details;
            }
            return details;
        }

        /// <summary>
        /// Gets the inbox details
        /// </summary>
        /// <returns></returns>
        public List<InboxDetail> getInboxDetails()
        {
            List<InboxDetail> details = null;
            if (mServResponse != null && mServResponse.inbox_details != null)
            {
                details = mServResponse.inbox_details;
            }
            return details;
        }

        /// <summary>
        /// Gets the inbox status
        /// </summary>
        /// <returns></returns>

        public List<InboxStatus> getInboxStatus()
        {
            // Returns null when there is no reply or no inbox_status.
            List<InboxStatus> stat = null;
             if (mServResponse != null && mServResponse != null)
             {
                 if (mServResponse.inbox_status != null)
                {
                    stat = mServResponse.inbox_status;
                }
            }
             return stat;
        }

        /// <summary>
        /// Gets the outbox status
        /// </summary>
        /// <returns></returns>
        public List<OutboxStatus> getOutboxStatus()
        {
            List<OutboxStatus> stat = null;
            if (mServResponse != null && mServResponse != null)
             {
                 if (mServResponse .outbox_status != null)
                {
                    stat = mServResponse.outbox_status;
                }
            }
            return stat;
        }

        /// <summary>
        /// Gets the send account
        /// </summary>
        /// <returns></returns>
        public List<SendAccount> getSendAccount()
        {
            List<SendAccount> send = null;
            if (mServResponse != null && mServResponse != null)
            {
                if (mServResponse.send != null)
                {
                    send = mServResponse.send;
                }
            }
            return send;
        }

        public int getCost()
        {
            // Any nonzero value, negative included, passes through; getBal behaves the same way.
            int cost = 0;
            if (mServResponse != null && mServResponse != null)
            {
                if (mServResponse.cost != 0)
                {
                    cost = mServResponse.cost;
                }
            }
            return cost;
        }

        public int  getBal()
        {
            int bal = 0;
            if (mServResponse != null && mServResponse != null)
            {
                if (mServResponse.bal != 0)
                {
                    bal = mServResponse.bal;
                }
            }
            return bal;
        }

        public int  getMore()
        {
            // Returns m as deserialized, which is 0 when the key is missing or there is no reply.
            int m = 0;
            if (mServResponse != null && mServResponse != null)
            {
                m = mServResponse.m;
            }
            return m;
        }

        /// <summary>
        /// Each list getter on these one-line forms gives a fresh empty list when there is no reply
        /// or the key is null.
        /// </summary>
        public List<BackupSummary> GetBackups() { return mServResponse != null && mServResponse.backups != null ? mServResponse.backups : new List<BackupSummary>(); }
        public List<FileList> GetFileList() { return mServResponse != null && mServResponse.file_list != null ? mServResponse.file_list : new List<FileList>(); }
        /// <summary>
        /// Gives "0" only when there is no reply; a parsed reply lacking file_count gives
        /// String.Empty, its initializer.
        /// </summary>
        public string GetFileCount() { return mServResponse != null ? mServResponse.file_count : "0"; }
        /// <summary>
        /// total_count starts at "0", so a parsed reply without it also gives "0".
        /// </summary>
        public string getTotalCount() { return mServResponse != null ? mServResponse.total_count : "0"; }
        /// <summary>
        /// These text getters return the field as stored: String.Empty when the reply lacks the key
        /// or there is no reply, and null if the key was sent as JSON null.
        /// </summary>
        public string GetStartIndex() { return mServResponse != null ? mServResponse.start_index : String.Empty; }
        public string getPlanReadme() { return mServResponse != null ? mServResponse.plan_readme : String.Empty; }
        public string getPlanRules() { return mServResponse != null ? mServResponse.plan_rules : String.Empty; }
        public string GetPlanJim() { return mServResponse != null ? mServResponse.plan_jim : String.Empty; }
        public string getS3FileUrl() { return mServResponse != null ? mServResponse.s3_file_url : String.Empty; }
        public string getS3MetaUrl() { return mServResponse != null ? mServResponse.s3_meta_url : String.Empty; }
        public string getS3SqliteUrl() { return mServResponse != null ? mServResponse.s3_sqlite_url : String.Empty; }
        public string getXAmzAcl() { return mServResponse != null ? mServResponse.x_amz_acl : String.Empty; }
        #endregion Public Method
    }
}
