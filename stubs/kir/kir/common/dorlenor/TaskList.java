// Stand-in for kir.common.dorlenor.jar, the outside Java signer that KIRService starts as
// `java -cp kir.common.dorlenor.jar kir.common.dorlenor.TaskList <settings> <in> <out>
// <makeTaskListFirst> <showGui> <showCerts> [<PIN>]` (settings, in, out and PIN in Base64). It reads
// the task list (first made from a MakeTaskList when makeTaskListFirst is True), signs each
// SigningTaskItem with the card of Card.java in the task's format (XAdES-BES enveloped for the
// XAdES formats and EDEKLARACJE, PAdES for PDF), verifies the XML signatures of each
// VerifyingTaskItem, records each result and writes the task list to the out file. No window is
// shown: the PIN must be given.
package kir.common.dorlenor;

import java.io.ByteArrayInputStream;
import java.io.ByteArrayOutputStream;
import java.io.File;
import java.nio.charset.StandardCharsets;
import java.nio.file.Files;
import java.security.MessageDigest;
import java.security.cert.X509Certificate;
import java.text.SimpleDateFormat;
import java.util.Base64;
import java.util.Calendar;
import java.util.Date;
import java.util.List;
import java.util.TimeZone;
import java.util.UUID;
import javax.xml.XMLConstants;
import javax.xml.crypto.dom.DOMStructure;
import javax.xml.crypto.dsig.CanonicalizationMethod;
import javax.xml.crypto.dsig.DigestMethod;
import javax.xml.crypto.dsig.Reference;
import javax.xml.crypto.dsig.SignatureMethod;
import javax.xml.crypto.dsig.Transform;
import javax.xml.crypto.dsig.XMLSignature;
import javax.xml.crypto.dsig.XMLSignatureFactory;
import javax.xml.crypto.dsig.dom.DOMSignContext;
import javax.xml.crypto.dsig.dom.DOMValidateContext;
import javax.xml.crypto.dsig.keyinfo.KeyInfoFactory;
import javax.xml.crypto.dsig.spec.C14NMethodParameterSpec;
import javax.xml.crypto.dsig.spec.TransformParameterSpec;
import javax.xml.parsers.DocumentBuilderFactory;
import javax.xml.transform.TransformerFactory;
import javax.xml.transform.dom.DOMSource;
import javax.xml.transform.stream.StreamResult;
import org.apache.pdfbox.pdmodel.PDDocument;
import org.apache.pdfbox.pdmodel.interactive.digitalsignature.PDSignature;
import org.bouncycastle.asn1.DERSet;
import org.bouncycastle.asn1.cms.Attribute;
import org.bouncycastle.asn1.cms.AttributeTable;
import org.bouncycastle.asn1.ess.ESSCertIDv2;
import org.bouncycastle.asn1.ess.SigningCertificateV2;
import org.bouncycastle.asn1.pkcs.PKCSObjectIdentifiers;
import org.bouncycastle.cert.jcajce.JcaCertStore;
import org.bouncycastle.cms.CMSProcessableByteArray;
import org.bouncycastle.cms.CMSSignedDataGenerator;
import org.bouncycastle.cms.DefaultSignedAttributeTableGenerator;
import org.bouncycastle.cms.jcajce.JcaSignerInfoGeneratorBuilder;
import org.bouncycastle.operator.jcajce.JcaContentSignerBuilder;
import org.bouncycastle.operator.jcajce.JcaDigestCalculatorProviderBuilder;
import org.w3c.dom.Document;
import org.w3c.dom.Element;
import org.w3c.dom.NodeList;

public class TaskList {
    private static final String XADES = "http://uri.etsi.org/01903/v1.3.2#";

    public static void main(String[] args) {
        System.setProperty("com.sun.org.apache.xml.internal.security.ignoreLineBreaks", "true");
        try {
            Card card = new Card(Card.text(args[0]));
            Document input = Card.parse(Files.readAllBytes(new File(Card.text(args[1])).toPath()));
            Document list = Boolean.parseBoolean(args[3]) ? make(input) : input;
            if (!"TaskList".equals(list.getDocumentElement().getLocalName())) {
                throw new Exception("Dokument nie jest listą zadań (TaskList).");
            }
            String pin = args.length > 6 ? Card.text(args[6]) : null;
            for (Element task : children(list.getDocumentElement(), "SigningTask")) {
                for (Element item : children(task, "SigningTaskItem")) {
                    sign(card, pin, task.getAttribute("Format"), item);
                }
            }
            for (Element task : children(list.getDocumentElement(), "VerifyingTask")) {
                for (Element item : children(task, "VerifyingTaskItem")) {
                    verify(item);
                }
            }
            TransformerFactory.newInstance().newTransformer().transform(new DOMSource(list), new StreamResult(new File(Card.text(args[2]))));
        } catch (Exception e) {
            Card.fail(e);
        }
    }

    /** Turns a MakeTaskList into the TaskList it asks for. */
    private static Document make(Document makeTaskList) throws Exception {
        if (!"MakeTaskList".equals(makeTaskList.getDocumentElement().getLocalName())) {
            throw new Exception("Dokument nie jest zleceniem listy zadań (MakeTaskList).");
        }
        Document list = DocumentBuilderFactory.newInstance().newDocumentBuilder().newDocument();
        Element root = (Element) list.appendChild(list.createElementNS(null, "TaskList"));
        for (Element make : children(makeTaskList.getDocumentElement(), "MakeSigningTask")) {
            Element properties = children(make, "MakeSigningTaskProperties").get(0);
            Element task = add(root, "SigningTask");
            task.setAttribute("Format", children(properties, "SignatureFormat").get(0).getTextContent().trim());
            task.setAttribute("DataEmbedding", children(properties, "DataEmbedding").get(0).getTextContent().trim());
            for (Element data : children(make, "DataToSign")) {
                Element item = add(task, "SigningTaskItem");
                item.setAttribute("Id", "ID-" + UUID.randomUUID());
                item.appendChild(list.importNode(data, true));
                add(add(item, "SignatureToCreate"), "Base64Binary");
            }
        }
        for (Element make : children(makeTaskList.getDocumentElement(), "MakeVerifyingTask")) {
            Element task = add(root, "VerifyingTask");
            for (Element container : children(make, "SignatureContainer")) {
                add(task, "VerifyingTaskItem").appendChild(list.importNode(container, true));
            }
        }
        return list;
    }

    private static void sign(Card card, String pin, String format, Element item) {
        Element result = add(item, "SigningResult");
        try {
            if (!card.file.exists()) {
                error(result, "Nie znaleziono karty.", Card.NO_CARD);
                return;
            }
            if (pin == null || pin.isEmpty()) {
                error(result, "Nie podano kodu PIN.", -1);
                return;
            }
            card.unlock(pin);
            byte[] data = read(children(item, "DataToSign").get(0));
            byte[] signed;
            if ("PAdES".equals(format)) {
                signed = pades(card, data);
            } else if (format.contains("XAdES") || "EDEKLARACJE".equals(format)) {
                signed = xades(card, data);
            } else {
                error(result, "Nieobsługiwany format podpisu: " + format + ".", -1);
                return;
            }
            Element target = children(children(item, "SignatureToCreate").get(0), null).get(0);
            if ("URI".equals(target.getLocalName())) {
                Files.write(file(target), signed);
            } else {
                target.setTextContent(Base64.getEncoder().encodeToString(signed));
            }
            add(result, "Result").setAttribute("code", "0");
            Element certificate = add(result, "SigningCertificate");
            certificate.setAttribute("certificateType", Card.qualified(card.certificate) ? "qualified" : "nonQualified");
            add(certificate, "Base64Binary").setTextContent(Base64.getEncoder().encodeToString(card.certificate.getEncoded()));
        } catch (Exception e) {
            error(result, e.getMessage() != null ? e.getMessage() : e.toString(), -1);
        }
    }

    private static void error(Element result, String message, int code) {
        add(result, "Result").setAttribute("code", "1");
        Element description = add(result, "Description");
        description.setTextContent(message);
        if (code >= 0) {
            description.setAttribute("code", Integer.toString(code));
        }
    }

    /** Result code 0: every signature is valid, 1: one is not or there is none. */
    private static void verify(Element item) {
        boolean valid;
        try {
            Document document = Card.parse(read(children(item, "SignatureContainer").get(0)));
            NodeList signatures = document.getElementsByTagNameNS(XMLSignature.XMLNS, "Signature");
            valid = signatures.getLength() > 0;
            for (int i = 0; i < signatures.getLength(); i++) {
                Element signature = (Element) signatures.item(i);
                X509Certificate certificate = (X509Certificate) java.security.cert.CertificateFactory.getInstance("X.509").generateCertificate(
                        new ByteArrayInputStream(Base64.getMimeDecoder().decode(signature.getElementsByTagNameNS(XMLSignature.XMLNS, "X509Certificate").item(0).getTextContent())));
                DOMValidateContext context = new DOMValidateContext(certificate.getPublicKey(), signature);
                NodeList properties = document.getElementsByTagNameNS(XADES, "SignedProperties");
                for (int p = 0; p < properties.getLength(); p++) {
                    context.setIdAttributeNS((Element) properties.item(p), null, "Id");
                }
                valid &= XMLSignatureFactory.getInstance("DOM").unmarshalXMLSignature(context).validate(context);
            }
        } catch (Exception e) {
            valid = false;
        }
        Element result = add(add(item, "Signature"), "VerificationResult");
        add(result, "Result").setAttribute("code", valid ? "0" : "1");
    }

    /** The document with an enveloped XAdES-BES signature (signing time and certificate signed). */
    public static byte[] xades(Card card, byte[] data) throws Exception {
        Document document = Card.parse(data);
        XMLSignatureFactory factory = XMLSignatureFactory.getInstance("DOM");
        String id = UUID.randomUUID().toString();
        Element qualifying = document.createElementNS(XADES, "xades:QualifyingProperties");
        qualifying.setAttributeNS(XMLConstants.XMLNS_ATTRIBUTE_NS_URI, "xmlns:xades", XADES);
        qualifying.setAttribute("Target", "#SIG-" + id);
        Element properties = add(qualifying, "xades:SignedProperties");
        properties.setAttribute("Id", "SP-" + id);
        Element signatureProperties = add(properties, "xades:SignedSignatureProperties");
        SimpleDateFormat time = new SimpleDateFormat("yyyy-MM-dd'T'HH:mm:ss'Z'");
        time.setTimeZone(TimeZone.getTimeZone("UTC"));
        add(signatureProperties, "xades:SigningTime").setTextContent(time.format(new Date()));
        Element cert = add(add(signatureProperties, "xades:SigningCertificate"), "xades:Cert");
        Element digest = add(cert, "xades:CertDigest");
        Element digestMethod = (Element) digest.appendChild(document.createElementNS(XMLSignature.XMLNS, "ds:DigestMethod"));
        digestMethod.setAttribute("Algorithm", DigestMethod.SHA256);
        digest.appendChild(document.createElementNS(XMLSignature.XMLNS, "ds:DigestValue")).setTextContent(
                Base64.getEncoder().encodeToString(MessageDigest.getInstance("SHA-256").digest(card.certificate.getEncoded())));
        Element issuerSerial = add(cert, "xades:IssuerSerial");
        issuerSerial.appendChild(document.createElementNS(XMLSignature.XMLNS, "ds:X509IssuerName")).setTextContent(card.certificate.getIssuerX500Principal().getName());
        issuerSerial.appendChild(document.createElementNS(XMLSignature.XMLNS, "ds:X509SerialNumber")).setTextContent(card.certificate.getSerialNumber().toString());

        CanonicalizationMethod c14n = factory.newCanonicalizationMethod(CanonicalizationMethod.EXCLUSIVE, (C14NMethodParameterSpec) null);
        Transform exclusive = factory.newTransform(CanonicalizationMethod.EXCLUSIVE, (TransformParameterSpec) null);
        DigestMethod sha256 = factory.newDigestMethod(DigestMethod.SHA256, null);
        List<Reference> references = List.of(
                factory.newReference("", sha256, List.of(factory.newTransform(Transform.ENVELOPED, (TransformParameterSpec) null), exclusive), null, null),
                factory.newReference("#SP-" + id, sha256, List.of(exclusive), "http://uri.etsi.org/01903#SignedProperties", null));
        KeyInfoFactory keyInfos = factory.getKeyInfoFactory();
        DOMSignContext context = new DOMSignContext(card.key, document.getDocumentElement());
        context.setDefaultNamespacePrefix("ds");
        context.setIdAttributeNS(properties, null, "Id");
        factory.newXMLSignature(
                factory.newSignedInfo(c14n, factory.newSignatureMethod(SignatureMethod.RSA_SHA256, null), references),
                keyInfos.newKeyInfo(List.of(keyInfos.newX509Data(List.of(card.certificate)))),
                List.of(factory.newXMLObject(List.of(new DOMStructure(qualifying)), null, null, null)),
                "SIG-" + id, null).sign(context);

        ByteArrayOutputStream output = new ByteArrayOutputStream();
        TransformerFactory.newInstance().newTransformer().transform(new DOMSource(document), new StreamResult(output));
        return output.toByteArray();
    }

    /** The PDF with a PAdES (ETSI.CAdES.detached) signature added as an incremental update. */
    public static byte[] pades(Card card, byte[] pdf) throws Exception {
        try (PDDocument document = PDDocument.load(pdf)) {
            PDSignature signature = new PDSignature();
            signature.setFilter(PDSignature.FILTER_ADOBE_PPKLITE);
            signature.setSubFilter(PDSignature.SUBFILTER_ETSI_CADES_DETACHED);
            signature.setName(card.certificate.getSubjectX500Principal().getName());
            signature.setSignDate(Calendar.getInstance());
            document.addSignature(signature, content -> {
                try {
                    Attribute signingCertificate = new Attribute(PKCSObjectIdentifiers.id_aa_signingCertificateV2, new DERSet(
                            new SigningCertificateV2(new ESSCertIDv2(MessageDigest.getInstance("SHA-256").digest(card.certificate.getEncoded())))));
                    CMSSignedDataGenerator generator = new CMSSignedDataGenerator();
                    generator.addSignerInfoGenerator(new JcaSignerInfoGeneratorBuilder(new JcaDigestCalculatorProviderBuilder().build())
                            .setSignedAttributeGenerator(new DefaultSignedAttributeTableGenerator(new AttributeTable(signingCertificate)))
                            .build(new JcaContentSignerBuilder("SHA256withRSA").build(card.key), card.certificate));
                    generator.addCertificates(new JcaCertStore(List.of(card.certificate)));
                    return generator.generate(new CMSProcessableByteArray(content.readAllBytes()), false).getEncoded("DER");
                } catch (Exception e) {
                    throw new java.io.IOException(e.getMessage(), e);
                }
            });
            ByteArrayOutputStream output = new ByteArrayOutputStream();
            document.saveIncremental(output);
            return output.toByteArray();
        }
    }

    /** Bytes of a DataToSign or SignatureContainer: its Base64Binary, or the file its URI names. */
    private static byte[] read(Element data) throws Exception {
        Element value = children(data, null).get(0);
        return "URI".equals(value.getLocalName()) ? Files.readAllBytes(file(value)) : Base64.getMimeDecoder().decode(value.getTextContent().trim());
    }

    /** The file of a "file:" URI (KirHelper.PreparePath). */
    private static java.nio.file.Path file(Element uri) {
        return java.nio.file.Paths.get(java.net.URI.create(uri.getTextContent().trim()));
    }

    private static Element add(Element parent, String name) {
        String namespace = name.startsWith("xades:") ? XADES : null;
        return (Element) parent.appendChild(parent.getOwnerDocument().createElementNS(namespace, name));
    }

    /** Child elements with the local name (all child elements for null). */
    private static List<Element> children(Element parent, String name) {
        List<Element> list = new java.util.ArrayList<>();
        for (org.w3c.dom.Node node = parent.getFirstChild(); node != null; node = node.getNextSibling()) {
            if (node instanceof Element && (name == null || name.equals(node.getLocalName()))) {
                list.add((Element) node);
            }
        }
        return list;
    }
}
