/*
 * Calls a remote SOAP service for courses, waypoints, users and speech audio over HTTP. Each
 * public method packs its arguments into an object array in declaration order and passes it, with
 * an operation name, to the SoapHttpClientProtocol base class. The base class builds a
 * document/literal wrapped request, posts it to Url and turns the reply back into objects.
 * Blocking methods call Invoke and cast element zero of the result array, while each Begin/End
 * pair runs the same exchange through BeginInvoke and EndInvoke. The class holds no fields of its
 * own, so Url, Timeout, credentials and similar settings on the base class apply to every call
 * made through one instance.
 */
namespace CalraNia.GpsTrainer.com.gpstrainer.www {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these wrapper methods instead of into them.
    /// DesignerCategory("code") makes Visual Studio open the class as code rather than in a
    /// designer. The binding attribute names the SOAP binding and its XML namespace; the method
    /// attributes below name no binding of their own, so they all fall under this one.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="WebServiceSoap", Namespace="http://routecoach.example/")]
    public class WebService : SoapHttpClientProtocol {

        /// <summary>
        /// Sets the default endpoint for a new instance. Invoke and BeginInvoke read Url when each
        /// call starts, so assigning Url after construction sends later calls from the same
        /// instance to another host.
        /// </summary>
        public WebService() {
            this.Url = "http://routecoach.example/webservice.asmx";
        }
        
        /// <summary>
        /// The first argument becomes the SOAPAction header value. Wrapped means the three
        /// arguments become child elements of one request element named after the operation, in
        /// RequestNamespace. Literal means plain schema-typed XML with no SOAP encoding attributes.
        /// The return attribute makes the byte array travel as a base64 text element, which
        /// XmlSerializer decodes back into bytes.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/TextToWav", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement(DataType="base64Binary")]
        public byte[] TextToWav(string inputText, int volume, string fileName) {
            // Invoke blocks the calling thread until the reply arrives or the base class Timeout
            // elapses. A SOAP fault from the server is raised as SoapException, and an HTTP or
            // network failure is raised as WebException. The array order must match the parameter
            // order: inputText, volume, fileName. If volume and fileName swap places, the request
            // is built from the wrong values.
            object[] results = this.Invoke("TextToWav", new object[] {
                        inputText,
                        volume,
                        fileName});
            // Element zero of the result array holds the deserialized return value. Out or ref
            // parameters would follow it, but this operation has none. The cast unwraps the
            // decoded base64 payload as a byte array.
            return ((byte[])(results[0]));
        }
        
        /// <summary>
        /// Starts the same TextToWav exchange without blocking and returns at once. When the reply
        /// arrives, the base class calls callback. asyncState is handed back unchanged through the
        /// AsyncState property of the returned IAsyncResult, so the caller can match the completion
        /// to its request.
        /// </summary>
        public System.IAsyncResult BeginTextToWav(string inputText, int volume, string fileName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TextToWav", new object[] {
                        inputText,
                        volume,
                        fileName}, callback, asyncState);
        }
        
        /// <summary>
        /// Takes the IAsyncResult from BeginTextToWav. EndInvoke blocks if the call has not
        /// finished yet, and it rethrows any fault or transport error raised during the call. That
        /// is why the End method is where the caller handles errors from the asynchronous path.
        /// </summary>
        public byte[] EndTextToWav(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <summary>
        /// Sends a text, a course identifier in string form and a DateTime. XmlSerializer writes
        /// the DateTime as an xs:dateTime element, so its Kind decides whether an offset is
        /// written. The server's answer comes back as a boolean element.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/ConvertTextToSpeech", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public bool ConvertTextToSpeech(string text, string courseIdString, System.DateTime timestamp) {
            // The parameter order text, courseIdString, timestamp must be kept in this array.
            // Invoke maps array positions to the wrapped request's child elements in the order the
            // method declares them.
            object[] results = this.Invoke("ConvertTextToSpeech", new object[] {
                        text,
                        courseIdString,
                        timestamp});
            // Unboxes the deserialized boolean from element zero. Because this is a value-type
            // cast, the declared return type and the cast must change together if the service
            // contract changes.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous twin of ConvertTextToSpeech. It sends the same three values in the same
        /// order, and the reply is read later through EndConvertTextToSpeech.
        /// </summary>
        public System.IAsyncResult BeginConvertTextToSpeech(string text, string courseIdString, System.DateTime timestamp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConvertTextToSpeech", new object[] {
                        text,
                        courseIdString,
                        timestamp}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the asynchronous ConvertTextToSpeech reply is in, then unboxes the same
        /// boolean the blocking method returns.
        /// </summary>
        public bool EndConvertTextToSpeech(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// An operation with no arguments and no return value. The request body is just the empty
        /// wrapper element in the service namespace.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/Noop", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void Noop() {
            // An empty array is passed because the method declares no parameters. Even so, Invoke
            // still throws on a SOAP fault or transport failure, so a normal return means one full
            // request and reply round trip finished.
            this.Invoke("Noop", new object[0]);
        }
        
        /// <summary>
        /// Starts the empty Noop request in the background. The callback fires once the reply or an
        /// error is available.
        /// </summary>
        public System.IAsyncResult BeginNoop(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Noop", new object[0], callback, asyncState);
        }
        
        /// <summary>
        /// Nothing is returned, but calling EndNoop still matters: it is where an error from the
        /// background Noop call is rethrown.
        /// </summary>
        public void EndNoop(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends one Waypoint as XML and gets a Waypoint back. The returned object is a new
        /// instance built from the reply, and the wp argument is not updated in place. Any values
        /// the server sets reach the caller only through the return value.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GenerateAudio", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint GenerateAudio(Waypoint wp) {
            // The single Waypoint is wrapped in a one-element array, so it is serialized as the wp
            // child of the request element.
            object[] results = this.Invoke("GenerateAudio", new object[] {
                        wp});
            return ((Waypoint)(results[0]));
        }
        
        public System.IAsyncResult BeginGenerateAudio(Waypoint wp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GenerateAudio", new object[] {
                        wp}, callback, asyncState);
        }
        
        /// <summary>
        /// Reads the Waypoint from the asynchronous GenerateAudio reply. As in the blocking form,
        /// this is a fresh object, not the one passed to BeginGenerateAudio.
        /// </summary>
        public Waypoint EndGenerateAudio(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Looks up records by a login string and returns an array of GpsFileInfo. XmlSerializer
        /// builds the array from the repeated child elements of the result element.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetAudioFileInfo", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public GpsFileInfo[] GetAudioFileInfo(string login) {
            object[] results = this.Invoke("GetAudioFileInfo", new object[] {
                        login});
            // Casts the deserialized array. Callers should check the result before iterating,
            // since its contents depend entirely on what the reply holds.
            return ((GpsFileInfo[])(results[0]));
        }
        
        /// <summary>
        /// Starts the GetAudioFileInfo request for one login without blocking the caller.
        /// </summary>
        public System.IAsyncResult BeginGetAudioFileInfo(string login, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAudioFileInfo", new object[] {
                        login}, callback, asyncState);
        }
        
        public GpsFileInfo[] EndGetAudioFileInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GpsFileInfo[])(results[0]));
        }
        
        /// <summary>
        /// Fetches a UserStatus object for a login. The whole object is rebuilt from the reply, so
        /// fields that do not appear in the reply keep the default values XmlSerializer gives them.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetUserStatus", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public UserStatus GetUserStatus(string login) {
            object[] results = this.Invoke("GetUserStatus", new object[] {
                        login});
            return ((UserStatus)(results[0]));
        }
        
        /// <summary>
        /// Background version of GetUserStatus. Its result is read through EndGetUserStatus using
        /// the IAsyncResult returned here.
        /// </summary>
        public System.IAsyncResult BeginGetUserStatus(string login, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUserStatus", new object[] {
                        login}, callback, asyncState);
        }
        
        public UserStatus EndGetUserStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UserStatus)(results[0]));
        }
        
        /// <summary>
        /// Sends a login, a configuration string and a DateTime, and expects no result. The
        /// configuration travels as one opaque string element; this proxy does not parse or check
        /// it.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/UpdateProgramConfiguration", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void UpdateProgramConfiguration(string login, string programConfiguration, System.DateTime timestamp) {
            // The return value of Invoke is discarded because the operation is void. Faults still
            // surface as exceptions from this call.
            this.Invoke("UpdateProgramConfiguration", new object[] {
                        login,
                        programConfiguration,
                        timestamp});
        }
        
        /// <summary>
        /// Starts UpdateProgramConfiguration in the background with the same three values in the
        /// same order.
        /// </summary>
        public System.IAsyncResult BeginUpdateProgramConfiguration(string login, string programConfiguration, System.DateTime timestamp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateProgramConfiguration", new object[] {
                        login,
                        programConfiguration,
                        timestamp}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the background configuration update and rethrows any error it raised.
        /// </summary>
        public void EndUpdateProgramConfiguration(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Fetches the configuration string for a login. The string is returned exactly as it was
        /// deserialized.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetProgramConfiguration", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetProgramConfiguration(string login) {
            object[] results = this.Invoke("GetProgramConfiguration", new object[] {
                        login});
            // Casts element zero to string. A reference cast like this does not throw on a null
            // element; it just passes null to the caller.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetProgramConfiguration(string login, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetProgramConfiguration", new object[] {
                        login}, callback, asyncState);
        }
        
        public string EndGetProgramConfiguration(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier string and unboxes an int from the reply.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/AddContinueWaypointsPercentComplete", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int AddContinueWaypointsPercentComplete(string sCourseId) {
            object[] results = this.Invoke("AddContinueWaypointsPercentComplete", new object[] {
                        sCourseId});
            // This is an unboxing cast, so the reply must deserialize to an int for the cast to
            // succeed.
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Starts the AddContinueWaypointsPercentComplete call in the background for one course
        /// identifier.
        /// </summary>
        public System.IAsyncResult BeginAddContinueWaypointsPercentComplete(string sCourseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddContinueWaypointsPercentComplete", new object[] {
                        sCourseId}, callback, asyncState);
        }
        
        public int EndAddContinueWaypointsPercentComplete(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The C# name is GetCourse, but RequestElementName and ResponseElementName set the XML
        /// element names to GetCourseString and GetCourseStringResponse. The return attribute names
        /// the result element GetCourseStringResult. Renaming the C# method therefore leaves the
        /// request XML unchanged, while the Guid overload further down uses the GetCourseGuid
        /// element names.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetCourseString", RequestElementName="GetCourseString", RequestNamespace="http://routecoach.example/", ResponseElementName="GetCourseStringResponse", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("GetCourseStringResult")]
        public Course GetCourse(string sCourseId) {
            // The name passed here is the method's own name, GetCourse. The framework can tell
            // this overload apart from the Guid one because that one is registered under the
            // message name GetCourse1.
            object[] results = this.Invoke("GetCourse", new object[] {
                        sCourseId});
            return ((Course)(results[0]));
        }
        
        /// <summary>
        /// Starts the string-keyed GetCourse in the background. It passes the same name, GetCourse,
        /// to BeginInvoke, so it uses the same GetCourseString request elements as the blocking
        /// call.
        /// </summary>
        public System.IAsyncResult BeginGetCourse(string sCourseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCourse", new object[] {
                        sCourseId}, callback, asyncState);
        }
        
        /// <summary>
        /// Reads the Course built from the GetCourseStringResult element of the asynchronous reply.
        /// </summary>
        public Course EndGetCourse(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Course)(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier string and returns an int unboxed from the reply. The request
        /// body holds only that identifier.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/AddContinueWaypoints", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int AddContinueWaypoints(string sCourseId) {
            object[] results = this.Invoke("AddContinueWaypoints", new object[] {
                        sCourseId});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Starts AddContinueWaypoints without blocking. The int result is read through
        /// EndAddContinueWaypoints.
        /// </summary>
        public System.IAsyncResult BeginAddContinueWaypoints(string sCourseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddContinueWaypoints", new object[] {
                        sCourseId}, callback, asyncState);
        }
        
        public int EndAddContinueWaypoints(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Sends four values, a course identifier and three doubles, and expects no result. Each
        /// double is written as an xs:double element.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/UpdateCourse", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void UpdateCourse(string courseId, double distanceKM, double altitudeGainKM, double altitudeLossKM) {
            // Array position decides which value goes into which element. For example, putting
            // altitudeGainKM first among the doubles would send it as distanceKM, and the server
            // would get a wrong but well-formed request.
            this.Invoke("UpdateCourse", new object[] {
                        courseId,
                        distanceKM,
                        altitudeGainKM,
                        altitudeLossKM});
        }
        
        /// <summary>
        /// Background form of UpdateCourse. It has the same four arguments in the same order, with
        /// callback and asyncState added at the end.
        /// </summary>
        public System.IAsyncResult BeginUpdateCourse(string courseId, double distanceKM, double altitudeGainKM, double altitudeLossKM, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateCourse", new object[] {
                        courseId,
                        distanceKM,
                        altitudeGainKM,
                        altitudeLossKM}, callback, asyncState);
        }
        
        /// <summary>
        /// Finishes the background UpdateCourse call. Any fault raised by the server is thrown
        /// here.
        /// </summary>
        public void EndUpdateCourse(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends a whole Course object and receives a Course back. The argument c is serialized in
        /// full, so every field it carries becomes part of the request body.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetCourseRecords", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Course GetCourseRecords(Course c) {
            object[] results = this.Invoke("GetCourseRecords", new object[] {
                        c});
            // The returned Course is a separate object built from the reply. The caller's c is not
            // changed by this call.
            return ((Course)(results[0]));
        }
        
        public System.IAsyncResult BeginGetCourseRecords(Course c, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCourseRecords", new object[] {
                        c}, callback, asyncState);
        }
        
        public Course EndGetCourseRecords(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Course)(results[0]));
        }
        
        /// <summary>
        /// Sends an int activity code, then longitude, latitude and a radius as doubles. Longitude
        /// comes before latitude, which is the reverse of the common latitude-first habit, so the
        /// array order here has to match the parameter list exactly.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/SelectCourses", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Course[] SelectCourses(int activityCode, double longitude, double latitude, double radiusKM) {
            object[] results = this.Invoke("SelectCourses", new object[] {
                        activityCode,
                        longitude,
                        latitude,
                        radiusKM});
            // Casts the deserialized Course array. Each element is built from one repeated child
            // of the result element.
            return ((Course[])(results[0]));
        }
        
        /// <summary>
        /// Starts SelectCourses in the background, with longitude still placed before latitude.
        /// </summary>
        public System.IAsyncResult BeginSelectCourses(int activityCode, double longitude, double latitude, double radiusKM, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SelectCourses", new object[] {
                        activityCode,
                        longitude,
                        latitude,
                        radiusKM}, callback, asyncState);
        }
        
        public Course[] EndSelectCourses(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Course[])(results[0]));
        }
        
        /// <summary>
        /// Fetches a LatLongRectangle for one course identifier string.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/WaypointBoundingRectangle", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public LatLongRectangle WaypointBoundingRectangle(string courseId) {
            object[] results = this.Invoke("WaypointBoundingRectangle", new object[] {
                        courseId});
            return ((LatLongRectangle)(results[0]));
        }
        
        /// <summary>
        /// Starts the bounding-rectangle request without blocking.
        /// </summary>
        public System.IAsyncResult BeginWaypointBoundingRectangle(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WaypointBoundingRectangle", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public LatLongRectangle EndWaypointBoundingRectangle(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((LatLongRectangle)(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier and returns one Course object built from the reply.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/SelectEssentialWaypointPositions", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Course SelectEssentialWaypointPositions(string courseId) {
            object[] results = this.Invoke("SelectEssentialWaypointPositions", new object[] {
                        courseId});
            return ((Course)(results[0]));
        }
        
        public System.IAsyncResult BeginSelectEssentialWaypointPositions(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SelectEssentialWaypointPositions", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public Course EndSelectEssentialWaypointPositions(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Course)(results[0]));
        }
        
        /// <summary>
        /// Same single identifier argument as the call above, but the reply is read as a Waypoint
        /// array rather than a Course.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/SelectEssentialWaypoints", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint[] SelectEssentialWaypoints(string courseId) {
            object[] results = this.Invoke("SelectEssentialWaypoints", new object[] {
                        courseId});
            // Casts element zero to a Waypoint array made from the repeated elements of the reply.
            return ((Waypoint[])(results[0]));
        }
        
        public System.IAsyncResult BeginSelectEssentialWaypoints(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SelectEssentialWaypoints", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public Waypoint[] EndSelectEssentialWaypoints(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint[])(results[0]));
        }
        
        /// <summary>
        /// C# allows this overload of GetCourse, but the proxy's method lookup needs a unique name
        /// for each operation. MessageName GetCourse1 gives it that name. On the wire it is sent as
        /// GetCourseGuid and read back from GetCourseGuidResult.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetCourseGuid", RequestElementName="GetCourseGuid", RequestNamespace="http://routecoach.example/", ResponseElementName="GetCourseGuidResponse", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("GetCourseGuidResult")]
        [WebMethod(MessageName="GetCourse1")]
        public Course GetCourse(System.Guid courseId) {
            // GetCourse1 is passed instead of GetCourse so that Invoke picks this overload's
            // metadata, including its Guid parameter and its GetCourseGuid element names. Passing
            // GetCourse here would send the string overload's request shape.
            object[] results = this.Invoke("GetCourse1", new object[] {
                        courseId});
            return ((Course)(results[0]));
        }
        
        /// <summary>
        /// The async pair for the Guid overload takes its names from the message name, GetCourse1,
        /// because BeginGetCourse and EndGetCourse already belong to the string overload.
        /// </summary>
        public System.IAsyncResult BeginGetCourse1(System.Guid courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCourse1", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public Course EndGetCourse1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Course)(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier, a login and a goal time, all as strings. Nothing is returned,
        /// so only a thrown exception signals failure.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GenerateRace", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void GenerateRace(string courseId, string login, string goalTime) {
            this.Invoke("GenerateRace", new object[] {
                        courseId,
                        login,
                        goalTime});
        }
        
        /// <summary>
        /// Starts GenerateRace in the background. Call EndGenerateRace to find out whether it
        /// failed.
        /// </summary>
        public System.IAsyncResult BeginGenerateRace(string courseId, string login, string goalTime, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GenerateRace", new object[] {
                        courseId,
                        login,
                        goalTime}, callback, asyncState);
        }
        
        public void EndGenerateRace(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends seven string arguments and returns one string. Each argument becomes a child
        /// element in declaration order, so the array below must list courseId, login, laps,
        /// difficulty, url, raceData and goalTime in that sequence.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/VerifyEntries", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string VerifyEntries(string courseId, string login, string laps, string difficulty, string url, string raceData, string goalTime) {
            object[] results = this.Invoke("VerifyEntries", new object[] {
                        courseId,
                        login,
                        laps,
                        difficulty,
                        url,
                        raceData,
                        goalTime});
            // Casts element zero to string. The proxy does not interpret the string's content.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Background version of VerifyEntries. It has the same seven strings in the same order,
        /// followed by callback and asyncState.
        /// </summary>
        public System.IAsyncResult BeginVerifyEntries(string courseId, string login, string laps, string difficulty, string url, string raceData, string goalTime, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VerifyEntries", new object[] {
                        courseId,
                        login,
                        laps,
                        difficulty,
                        url,
                        raceData,
                        goalTime}, callback, asyncState);
        }
        
        public string EndVerifyEntries(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier, a login and a goal time as strings, and returns a string from
        /// the reply. The proxy does not check the goal time's format.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/VerifyGoalTime", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string VerifyGoalTime(string courseId, string login, string goalTime) {
            object[] results = this.Invoke("VerifyGoalTime", new object[] {
                        courseId,
                        login,
                        goalTime});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts VerifyGoalTime in the background with the same three strings in the same order.
        /// </summary>
        public System.IAsyncResult BeginVerifyGoalTime(string courseId, string login, string goalTime, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VerifyGoalTime", new object[] {
                        courseId,
                        login,
                        goalTime}, callback, asyncState);
        }
        
        public string EndVerifyGoalTime(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends a Waypoint and returns a Waypoint. As with the other waypoint operations, the
        /// result is a new object built from the reply, not the argument.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/DeleteWaypoint", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint DeleteWaypoint(Waypoint wp) {
            object[] results = this.Invoke("DeleteWaypoint", new object[] {
                        wp});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Starts DeleteWaypoint in the background. The Waypoint it returns is read through
        /// EndDeleteWaypoint.
        /// </summary>
        public System.IAsyncResult BeginDeleteWaypoint(Waypoint wp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteWaypoint", new object[] {
                        wp}, callback, asyncState);
        }
        
        public Waypoint EndDeleteWaypoint(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Sends a Waypoint and expects no result. The argument is serialized once when the request
        /// is built, so any later changes the caller makes to target are not sent.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/MoveWaypoint", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void MoveWaypoint(Waypoint target) {
            this.Invoke("MoveWaypoint", new object[] {
                        target});
        }
        
        /// <summary>
        /// Background form of MoveWaypoint. Errors are rethrown by EndMoveWaypoint.
        /// </summary>
        public System.IAsyncResult BeginMoveWaypoint(Waypoint target, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("MoveWaypoint", new object[] {
                        target}, callback, asyncState);
        }
        
        public void EndMoveWaypoint(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Takes courseId, then a DateTime, then the type string. The timestamp sits second here,
        /// while UpdateWaypoint below puts extra text after it, so each array must follow its own
        /// method's parameter order.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/UpdateWaypointType", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void UpdateWaypointType(string courseId, System.DateTime timestamp, string waypointType) {
            this.Invoke("UpdateWaypointType", new object[] {
                        courseId,
                        timestamp,
                        waypointType});
        }
        
        /// <summary>
        /// Starts UpdateWaypointType in the background with courseId, timestamp and waypointType in
        /// that order.
        /// </summary>
        public System.IAsyncResult BeginUpdateWaypointType(string courseId, System.DateTime timestamp, string waypointType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateWaypointType", new object[] {
                        courseId,
                        timestamp,
                        waypointType}, callback, asyncState);
        }
        
        public void EndUpdateWaypointType(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// The C# name is UpdateWaypoint, but the request and response elements are named
        /// UpdateWaypointDescription and UpdateWaypointDescriptionResponse. That matches the
        /// SOAPAction given in the same attribute. Two description strings follow the identifier
        /// and timestamp.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/UpdateWaypointDescription", RequestElementName="UpdateWaypointDescription", RequestNamespace="http://routecoach.example/", ResponseElementName="UpdateWaypointDescriptionResponse", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void UpdateWaypoint(string courseId, System.DateTime timestamp, string textDescription, string audioDescription) {
            // The operation name passed is the C# method name. The element renaming in the
            // attribute only changes the XML that gets written, not this lookup.
            this.Invoke("UpdateWaypoint", new object[] {
                        courseId,
                        timestamp,
                        textDescription,
                        audioDescription});
        }
        
        /// <summary>
        /// Starts UpdateWaypoint in the background. It still produces the UpdateWaypointDescription
        /// request element.
        /// </summary>
        public System.IAsyncResult BeginUpdateWaypoint(string courseId, System.DateTime timestamp, string textDescription, string audioDescription, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateWaypoint", new object[] {
                        courseId,
                        timestamp,
                        textDescription,
                        audioDescription}, callback, asyncState);
        }
        
        public void EndUpdateWaypoint(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends one course identifier and expects no result. Only an exception reports a problem.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/FinalizeWaypointData", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void FinalizeWaypointData(string courseId) {
            this.Invoke("FinalizeWaypointData", new object[] {
                        courseId});
        }
        
        /// <summary>
        /// Starts FinalizeWaypointData in the background. Call EndFinalizeWaypointData to surface
        /// any error.
        /// </summary>
        public System.IAsyncResult BeginFinalizeWaypointData(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FinalizeWaypointData", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public void EndFinalizeWaypointData(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends a course identifier, a double percent and a distance given as a string, and
        /// returns a Waypoint. The distance is passed as text, so the proxy does not check its
        /// format.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/InsertProfileInterval", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint InsertProfileInterval(string courseId, double percent, string distance) {
            object[] results = this.Invoke("InsertProfileInterval", new object[] {
                        courseId,
                        percent,
                        distance});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Background form of InsertProfileInterval, with the same argument order.
        /// </summary>
        public System.IAsyncResult BeginInsertProfileInterval(string courseId, double percent, string distance, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InsertProfileInterval", new object[] {
                        courseId,
                        percent,
                        distance}, callback, asyncState);
        }
        
        public Waypoint EndInsertProfileInterval(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Sends a previous Waypoint object plus a course identifier, longitude, latitude and a
        /// distance string. As in SelectCourses, longitude comes before latitude.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/InsertInterval", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint InsertInterval(Waypoint prev, string courseId, double longitude, double latitude, string distance) {
            // The prev Waypoint is serialized in full inside the request, next to the plain
            // values, in declaration order.
            object[] results = this.Invoke("InsertInterval", new object[] {
                        prev,
                        courseId,
                        longitude,
                        latitude,
                        distance});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Starts InsertInterval in the background. The five values keep their positions, with
        /// callback and asyncState after them.
        /// </summary>
        public System.IAsyncResult BeginInsertInterval(Waypoint prev, string courseId, double longitude, double latitude, string distance, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InsertInterval", new object[] {
                        prev,
                        courseId,
                        longitude,
                        latitude,
                        distance}, callback, asyncState);
        }
        
        public Waypoint EndInsertInterval(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier, a double percent and a waypoint type string, and returns a
        /// Waypoint built from the reply.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/InsertProfileWaypoint", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint InsertProfileWaypoint(string courseId, double percent, string waypointType) {
            object[] results = this.Invoke("InsertProfileWaypoint", new object[] {
                        courseId,
                        percent,
                        waypointType});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Starts InsertProfileWaypoint in the background with the same three arguments in the same
        /// order.
        /// </summary>
        public System.IAsyncResult BeginInsertProfileWaypoint(string courseId, double percent, string waypointType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InsertProfileWaypoint", new object[] {
                        courseId,
                        percent,
                        waypointType}, callback, asyncState);
        }
        
        public Waypoint EndInsertProfileWaypoint(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// The boolean after comes first, then the selected Waypoint and the Waypoint to insert.
        /// Swapping the two Waypoint arguments in the array would still produce a valid request,
        /// but with the roles reversed.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/InsertWaypoint", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint InsertWaypoint(bool after, Waypoint selectedWP, Waypoint wp) {
            object[] results = this.Invoke("InsertWaypoint", new object[] {
                        after,
                        selectedWP,
                        wp});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Background form of InsertWaypoint. The after flag stays in the first position.
        /// </summary>
        public System.IAsyncResult BeginInsertWaypoint(bool after, Waypoint selectedWP, Waypoint wp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InsertWaypoint", new object[] {
                        after,
                        selectedWP,
                        wp}, callback, asyncState);
        }
        
        public Waypoint EndInsertWaypoint(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Sends a selected Waypoint and a whole Waypoint array in one request. Every element of
        /// the array is serialized, so the request grows with the number of waypoints passed.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/DetectTurnAroundInsertWaypoints", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint DetectTurnAroundInsertWaypoints(Waypoint selectedWP, Waypoint[] waypoints) {
            // The array is passed as one element of the argument array. Invoke writes it as a
            // single child element that holds one entry per waypoint.
            object[] results = this.Invoke("DetectTurnAroundInsertWaypoints", new object[] {
                        selectedWP,
                        waypoints});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Starts DetectTurnAroundInsertWaypoints in the background. The waypoint array is
        /// serialized when the request is built.
        /// </summary>
        public System.IAsyncResult BeginDetectTurnAroundInsertWaypoints(Waypoint selectedWP, Waypoint[] waypoints, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DetectTurnAroundInsertWaypoints", new object[] {
                        selectedWP,
                        waypoints}, callback, asyncState);
        }
        
        public Waypoint EndDetectTurnAroundInsertWaypoints(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier string and a boolean unit flag, and returns a string. The flag
        /// is written as an xs:boolean element.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/StandardCourseLength", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string StandardCourseLength(string courseIdString, bool usingMetricUnits) {
            object[] results = this.Invoke("StandardCourseLength", new object[] {
                        courseIdString,
                        usingMetricUnits});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts StandardCourseLength in the background with the identifier first and the unit
        /// flag second.
        /// </summary>
        public System.IAsyncResult BeginStandardCourseLength(string courseIdString, bool usingMetricUnits, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("StandardCourseLength", new object[] {
                        courseIdString,
                        usingMetricUnits}, callback, asyncState);
        }
        
        public string EndStandardCourseLength(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends two Waypoint objects and a target length as a string, and returns a Waypoint. The
        /// length string is forwarded unchanged; the proxy does no parsing or unit conversion.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/InsertStandardFinish", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint InsertStandardFinish(Waypoint selectedWP, Waypoint wp, string targetCourseLenString) {
            object[] results = this.Invoke("InsertStandardFinish", new object[] {
                        selectedWP,
                        wp,
                        targetCourseLenString});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Background form of InsertStandardFinish, keeping the selectedWP, wp,
        /// targetCourseLenString order.
        /// </summary>
        public System.IAsyncResult BeginInsertStandardFinish(Waypoint selectedWP, Waypoint wp, string targetCourseLenString, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InsertStandardFinish", new object[] {
                        selectedWP,
                        wp,
                        targetCourseLenString}, callback, asyncState);
        }
        
        public Waypoint EndInsertStandardFinish(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Fetches a User object for a login string. The User is rebuilt from the reply's XML.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetUser", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public User GetUser(string login) {
            object[] results = this.Invoke("GetUser", new object[] {
                        login});
            return ((User)(results[0]));
        }
        
        /// <summary>
        /// Starts GetUser in the background for one login.
        /// </summary>
        public System.IAsyncResult BeginGetUser(string login, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUser", new object[] {
                        login}, callback, asyncState);
        }
        
        public User EndGetUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((User)(results[0]));
        }
        
        /// <summary>
        /// Sends a login and returns a Waypoint. A Waypoint type is reused here to carry a
        /// location.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/InitialUserLocation", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint InitialUserLocation(string login) {
            object[] results = this.Invoke("InitialUserLocation", new object[] {
                        login});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Starts InitialUserLocation in the background. The Waypoint is read through
        /// EndInitialUserLocation.
        /// </summary>
        public System.IAsyncResult BeginInitialUserLocation(string login, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InitialUserLocation", new object[] {
                        login}, callback, asyncState);
        }
        
        public Waypoint EndInitialUserLocation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Takes the course identifier as a Guid, unlike most methods here, which take a string.
        /// XmlSerializer writes the Guid in its standard hyphenated text form. Nothing is returned.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GenerateWaypointAnouncements", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void GenerateWaypointAnouncements(System.Guid courseId) {
            this.Invoke("GenerateWaypointAnouncements", new object[] {
                        courseId});
        }
        
        /// <summary>
        /// Starts GenerateWaypointAnouncements in the background. Errors come back through
        /// EndGenerateWaypointAnouncements.
        /// </summary>
        public System.IAsyncResult BeginGenerateWaypointAnouncements(System.Guid courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GenerateWaypointAnouncements", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public void EndGenerateWaypointAnouncements(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends a course identifier string and returns a Waypoint array built from the repeated
        /// elements of the reply.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetWaypoints", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint[] GetWaypoints(string courseId) {
            object[] results = this.Invoke("GetWaypoints", new object[] {
                        courseId});
            return ((Waypoint[])(results[0]));
        }
        
        /// <summary>
        /// Starts GetWaypoints in the background. The array is read through EndGetWaypoints.
        /// </summary>
        public System.IAsyncResult BeginGetWaypoints(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetWaypoints", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public Waypoint[] EndGetWaypoints(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint[])(results[0]));
        }
        
        /// <summary>
        /// Sends a course identifier string and returns a single Waypoint.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/GetStartWaypoint", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Waypoint GetStartWaypoint(string courseId) {
            object[] results = this.Invoke("GetStartWaypoint", new object[] {
                        courseId});
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Starts GetStartWaypoint in the background for one course identifier.
        /// </summary>
        public System.IAsyncResult BeginGetStartWaypoint(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetStartWaypoint", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public Waypoint EndGetStartWaypoint(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Waypoint)(results[0]));
        }
        
        /// <summary>
        /// Takes a Guid course identifier and returns a string rather than a boolean. Callers get
        /// whatever text the reply carries; this proxy does not interpret it.
        /// </summary>
        [SoapDocumentMethodAttribute("http://routecoach.example/WaypointsValid", RequestNamespace="http://routecoach.example/", ResponseNamespace="http://routecoach.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string WaypointsValid(System.Guid courseId) {
            object[] results = this.Invoke("WaypointsValid", new object[] {
                        courseId});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts WaypointsValid in the background. The Guid is serialized the same way as in the
        /// blocking call.
        /// </summary>
        public System.IAsyncResult BeginWaypointsValid(System.Guid courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WaypointsValid", new object[] {
                        courseId}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the asynchronous WaypointsValid reply is in, rethrows any error, and
        /// returns element zero cast to string.
        /// </summary>
        public string EndWaypointsValid(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
