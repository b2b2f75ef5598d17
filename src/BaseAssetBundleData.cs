/*
 * Holds a bundle's file name, expansion pack ID and binary-storage flag, plus loaded and loading
 * flags exposed through virtual IsLoaded and IsLoading properties that subclasses may override.
 */
using System;

public class BaseAssetBundleData {
    public String fileName;
    public int expansionPackID;
    public bool isStoredInBinary;
    
    protected bool _isLoaded = false, _isLoading = false;
    
    public virtual bool IsLoaded {
        get {
            return _isLoaded;
        }
        
        set {
            _isLoaded = value;
        }
    }

    public virtual bool IsLoading {
        get {
            return _isLoading;
        }
        
        set {
            _isLoading = value;
        }
    }
}
