// Stand-in for xades.common.dorlenor.jar, the outside Java signer that ZUSService starts as
// `java -jar xades.common.dorlenor.jar <p12 Base64> <password> <in file> <out file> [<xpath>]`
// (all but the P12 are Base64 of UTF-8 text). It signs the document (or the node the xpath
// selects) with an enveloped XMLDSig signature made with the key of the PKCS#12 and writes the
// result to the out file. A failure goes to stdout as "Exception: " + Base64 of the message.
package xades.common.dorlenor;

import java.io.ByteArrayInputStream;
import java.io.File;
import java.nio.charset.StandardCharsets;
import java.security.KeyStore;
import java.security.PrivateKey;
import java.security.cert.X509Certificate;
import java.security.interfaces.RSAPrivateKey;
import java.util.Base64;
import java.util.Collections;
import java.util.List;
import javax.xml.crypto.dsig.CanonicalizationMethod;
import javax.xml.crypto.dsig.DigestMethod;
import javax.xml.crypto.dsig.Reference;
import javax.xml.crypto.dsig.SignatureMethod;
import javax.xml.crypto.dsig.SignedInfo;
import javax.xml.crypto.dsig.Transform;
import javax.xml.crypto.dsig.XMLSignatureFactory;
import javax.xml.crypto.dsig.dom.DOMSignContext;
import javax.xml.crypto.dsig.keyinfo.KeyInfoFactory;
import javax.xml.crypto.dsig.spec.C14NMethodParameterSpec;
import javax.xml.crypto.dsig.spec.TransformParameterSpec;
import javax.xml.parsers.DocumentBuilder;
import javax.xml.parsers.DocumentBuilderFactory;
import javax.xml.transform.TransformerFactory;
import javax.xml.transform.dom.DOMSource;
import javax.xml.transform.stream.StreamResult;
import javax.xml.xpath.XPathConstants;
import javax.xml.xpath.XPathFactory;
import org.w3c.dom.Document;
import org.w3c.dom.Node;

public class Main {
    public static void main(String[] args) {
        System.setProperty("com.sun.org.apache.xml.internal.security.ignoreLineBreaks", "true");
        try {
            char[] password = text(args[1]).toCharArray();
            KeyStore store = KeyStore.getInstance("PKCS12");
            store.load(new ByteArrayInputStream(Base64.getDecoder().decode(args[0])), password);
            String alias = Collections.list(store.aliases()).stream().filter(a -> {
                try { return store.isKeyEntry(a); } catch (Exception e) { return false; }
            }).findFirst().orElseThrow(() -> new Exception("Brak klucza prywatnego w certyfikacie."));
            PrivateKey key = (PrivateKey) store.getKey(alias, password);
            X509Certificate certificate = (X509Certificate) store.getCertificate(alias);

            DocumentBuilderFactory factory = DocumentBuilderFactory.newInstance();
            factory.setNamespaceAware(true);
            DocumentBuilder builder = factory.newDocumentBuilder();
            Document document = builder.parse(new File(text(args[2])));
            if (args.length > 4 && !args[4].isEmpty()) {
                Node node = (Node) XPathFactory.newInstance().newXPath().evaluate(text(args[4]), document, XPathConstants.NODE);
                if (node == null) {
                    throw new Exception("Zły XPath.");
                }
                Document selected = builder.newDocument();
                selected.appendChild(selected.importNode(node, true));
                document = selected;
            }

            XMLSignatureFactory signatures = XMLSignatureFactory.getInstance("DOM");
            Reference reference = signatures.newReference("", signatures.newDigestMethod(DigestMethod.SHA256, null),
                    List.of(signatures.newTransform(Transform.ENVELOPED, (TransformParameterSpec) null),
                            signatures.newTransform(CanonicalizationMethod.INCLUSIVE, (TransformParameterSpec) null)),
                    null, null);
            SignedInfo signedInfo = signatures.newSignedInfo(
                    signatures.newCanonicalizationMethod(CanonicalizationMethod.INCLUSIVE, (C14NMethodParameterSpec) null),
                    signatures.newSignatureMethod(key instanceof RSAPrivateKey ? SignatureMethod.RSA_SHA256 : SignatureMethod.ECDSA_SHA256, null),
                    List.of(reference));
            KeyInfoFactory keyInfos = signatures.getKeyInfoFactory();
            signatures.newXMLSignature(signedInfo, keyInfos.newKeyInfo(List.of(keyInfos.newX509Data(List.of(certificate)))))
                    .sign(new DOMSignContext(key, document.getDocumentElement()));

            TransformerFactory.newInstance().newTransformer().transform(new DOMSource(document), new StreamResult(new File(text(args[3]))));
        } catch (Exception e) {
            String message = e.getMessage() != null ? e.getMessage() : e.toString();
            System.out.print("Exception: " + Base64.getEncoder().encodeToString(message.getBytes(StandardCharsets.UTF_8)));
        }
    }

    private static String text(String base64) {
        return new String(Base64.getDecoder().decode(base64), StandardCharsets.UTF_8);
    }
}
