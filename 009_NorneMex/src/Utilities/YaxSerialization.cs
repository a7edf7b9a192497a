/*
 * Wraps YAXLib: ToXmlString turns an object into XML, and two FromXmlString overloads parse XML
 * into a T, turning the known YAX exceptions into a ResultTuple with a message. One overload
 * returns the object and reports the outcome through an out ResultTuple; the other returns the
 * ResultTuple and hands out the object. Since T appears only in the return type of the first,
 * calls that rely on type inference, such as ChannelStateMap.FromXmlString, resolve to the second.
 */
using Branelor.Tools;
using YAXLib;

namespace NorneMex.Utilities
{
    public static class YaxSerialization
    {
        /// <param name="xmlString">xml as string</param>
        /// <param name="result">Deserialization result with error messages</param>
        /// <param name="exceptionHandlingPolicies">yax exception handling polices. default: all default (possible exceptions are thrown)</param>
        /// <typeparam name="T">Name of the xmlroot class</typeparam>
        /// <returns>object if suceeded, null otherwise</returns>
        public static T FromXmlString<T>(string xmlString, out ResultTuple result, YAXExceptionHandlingPolicies exceptionHandlingPolicies = YAXExceptionHandlingPolicies.ThrowWarningsAndErrors) where T : class, new()
        {
            // With the default ThrowWarningsAndErrors policy, YAX warnings also throw and end up
            // reported as failures.
            YAXSerializer serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);
            // Stays null unless deserialization produced an object.
            T deserializedObj = null;
            // The specific YAX exceptions are handled before the general YAXException, which
            // catches the remaining YAX errors; exceptions of other types reach the caller.
            try
            {
                object obj = serializer.Deserialize(xmlString);
                if (obj != null)
                {
                    result = new ResultTuple(true, "OK");
                    deserializedObj = obj as T;
                }
                else
                {
                    result = new ResultTuple(false, "Deserialize failed");
                }
            }
            catch (YAXElementMissingException ex)
            {
                result = new ResultTuple(false, "Missing Element: " + ex.ElementName);
            }
            catch (YAXBadlyFormedXML ex)
            {
                result = new ResultTuple(false, "File format error: Badly formed XML: " + ex.Message);
            }
            catch (YAXException ex)
            {
                result = new ResultTuple(false, "Could not load xml file. File is not compatible\n" + ex.Message);
            }

            return deserializedObj;
        }

        /// <param name="xmlString">xml as string</param>
        /// <param name="obj">The deserialized object</param>
        /// <param name="exceptionHandlingPolicies">yax exception handling polices. default: all default (possible exceptions are thrown)</param>
        /// <typeparam name="T">Name of the xmlroot class</typeparam>
        /// <returns>ResultTuple</returns>
        public static ResultTuple FromXmlString<T>(string xmlString, out T obj, YAXExceptionHandlingPolicies exceptionHandlingPolicies = YAXExceptionHandlingPolicies.ThrowWarningsAndErrors) where T : class, new()
        {
            YAXSerializer serializer = new YAXSerializer(typeof(T), exceptionHandlingPolicies);
            // obj stays null on every failure path, so callers must check the returned result
            // before using it.
            obj = default;
            ResultTuple result;
            try
            {
                object xmlObject = serializer.Deserialize(xmlString);
                if (xmlObject != null)
                {
                    result = new ResultTuple(true, "OK");
                    obj = xmlObject as T;
                }
                else
                {
                    // A null result from Deserialize is reported as a failure that names the type.
                    result = new ResultTuple(false, $"Deserialize of {typeof(T)} failed");
                }
            }
            catch (YAXElementMissingException ex)
            {
                result = new ResultTuple(false, "Missing element in XML file: " + ex.ElementName);
            }
            catch (YAXAttributeMissingException ex)
            {
                result = new ResultTuple(false, "Missing attribute in XML file: " + ex.Message);
            }
            catch (YAXBadlyFormedXML ex)
            {
                result = new ResultTuple(false, "File format error: Badly formed XML: " + ex.Message);
            }
            catch (YAXException ex)
            {
                result = new ResultTuple(false, "Could not load XML file. File is not compatible\n" + ex.Message);
            }

            return result;
        }

        public static string ToXmlString<T>(T obj)
        {
            // The serializer is created for the static type T with YAX's default exception policy.
            YAXSerializer serializer = new YAXSerializer(typeof(T));
            return serializer.Serialize(obj);
        }
    }
}
