/*
 * Static wrappers around Unity's Debug logging, plus null checks that log an error naming the
 * object and, when given, the caller and a context object, then return whether it was non-null.
 * The one-argument check returns its result without logging.
 */
using UnityEngine;

public class DebugHelper : MonoBehaviour {
    public static void Log(string message) {
        Debug.Log(message);
    }

    /// <summary>
    /// The context object is the one the Console highlights when the entry is selected.
    /// </summary>
    public static void Log(string message, Object context) {
        Debug.Log(message, context);
    }

    public static void LogWarning(string message) {
        Debug.LogWarning(message);
    }

    public static void LogError(string message) {
        Debug.LogError(message);
    }

    public static void LogError(string message, Object context) {
        Debug.LogError(message, context);
    }

    public static bool AssertNotNull(Object objectToTest, string nameOfTheObjectToTest, string nameOfTheCaller, Object context) {
        // UnityEngine.Object's == overload also treats a destroyed object as null.
        if (objectToTest == null) {
            LogError(nameOfTheObjectToTest + " is null in " + nameOfTheCaller, context);
            return false;
        }
        return true;
    }

    public static bool AssertNotNull(Object objectToTest, string nameOfTheObjectToTest, string nameOfTheCaller) {
        if (objectToTest == null) {
            LogError(nameOfTheObjectToTest + " is null in " + nameOfTheCaller);
            return false;
        }
        return true;
    }

    public static bool AssertNotNull(Object objectToTest, string nameOfTheObjectToTest){
        if (objectToTest == null) {
            LogError(nameOfTheObjectToTest + " is null");
            return false;
        }
        return true;
    }

    public static bool AssertNotNull(Object objectToTest) {
        if (objectToTest == null) {
            return false;
        }
        return true;
    }
}
