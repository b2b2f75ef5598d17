using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One call to the game server: PHPHandler.Request makes it and queues it; the caller then adds its params
/// (and at most one file). PHPHandler sends it, passes the answer to its callback, and then marks it handled.
/// </summary>
public class PHPRequest {

    public PHPAction action;
    public PHPBinaryFile binaryFile;
    public PHPHandler.Callback callback;
    public bool isHandled = false;

    public PHPRequest(int pConnectID, string pClassName, string pMethodName, PHPHandler.Callback pCallback) {
        action.connect_id = pConnectID;
        action.class_name = pClassName;
        action.method_name = pMethodName;
        action.request_params = new Dictionary<string, object>();
        callback = pCallback;
    }

    public void AddParam(string pName, object pValue) {
        action.request_params[pName] = pValue;
    }

    public void SetBinaryFile(string pFieldName, byte[] pContents, string pFileName, string pMimeType) {
        binaryFile.fieldName = pFieldName;
        binaryFile.contents = pContents;
        binaryFile.fileName = pFileName;
        binaryFile.mimeType = pMimeType;
    }

    /// The form the server reads: connect_id, class_name, method_name, every param, and the file if there is one.
    public WWWForm ToForm() {
        WWWForm form = new WWWForm();
        form.AddField("connect_id", action.connect_id.ToString(CultureInfo.InvariantCulture));
        form.AddField("class_name", action.class_name);
        form.AddField("method_name", action.method_name);
        foreach(KeyValuePair<string, object> param in action.request_params) {
            form.AddField(param.Key, System.Convert.ToString(param.Value, CultureInfo.InvariantCulture) ?? string.Empty);
        }
        if(binaryFile.contents != null) {
            form.AddBinaryData(binaryFile.fieldName, binaryFile.contents, binaryFile.fileName, binaryFile.mimeType);
        }
        return form;
    }
}
