// Stand-in for the signing card behind kir.common.dorlenor.jar (see TaskList.java): the card is
// the PKCS#12 key store that settings.xml names (<card>, relative to the settings folder), and
// its password is the card's PIN. A failure reaches KIRService on stdout as
// "KirCommonException: " + Base64 of the message.
package kir.common.dorlenor;

import java.io.File;
import java.io.FileInputStream;
import java.io.InputStream;
import java.nio.charset.StandardCharsets;
import java.security.KeyStore;
import java.security.PrivateKey;
import java.security.cert.X509Certificate;
import java.util.Base64;
import java.util.Collections;
import javax.xml.parsers.DocumentBuilderFactory;
import org.w3c.dom.Document;

public class Card {
    /** Raised when the card is missing; KIRService adds its reader hint for this code. */
    static final int NO_CARD = 2017;

    final File file;
    public PrivateKey key;
    public X509Certificate certificate;

    Card(String settingsPath) throws Exception {
        File settings = new File(settingsPath);
        String name = parse(java.nio.file.Files.readAllBytes(settings.toPath())).getElementsByTagName("card").item(0).getTextContent().trim();
        file = new File(settings.getParentFile(), name);
    }

    /** A card that holds the given key and certificate (used by the SimplySign stand-in). */
    public Card(PrivateKey key, X509Certificate certificate) {
        file = null;
        this.key = key;
        this.certificate = certificate;
    }

    /** Opens the card with the PIN (null lists the certificates only). */
    KeyStore open(String pin) throws Exception {
        KeyStore store = KeyStore.getInstance("PKCS12");
        try (InputStream stream = new FileInputStream(file)) {
            store.load(stream, pin == null ? null : pin.toCharArray());
        } catch (java.io.IOException e) {
            throw new Exception("Niepoprawny kod PIN.");
        }
        return store;
    }

    /** Reads the key and certificate once; later calls keep them. */
    void unlock(String pin) throws Exception {
        if (key != null) {
            return;
        }
        KeyStore store = open(pin);
        for (String alias : Collections.list(store.aliases())) {
            if (store.isKeyEntry(alias)) {
                key = (PrivateKey) store.getKey(alias, pin.toCharArray());
                certificate = (X509Certificate) store.getCertificate(alias);
                return;
            }
        }
        throw new Exception("Brak klucza prywatnego na karcie.");
    }

    /** A certificate with QC statements (1.3.6.1.5.5.7.1.3) counts as qualified. */
    static boolean qualified(X509Certificate certificate) {
        return certificate.getExtensionValue("1.3.6.1.5.5.7.1.3") != null;
    }

    static Document parse(byte[] xml) throws Exception {
        DocumentBuilderFactory factory = DocumentBuilderFactory.newInstance();
        factory.setNamespaceAware(true);
        return factory.newDocumentBuilder().parse(new java.io.ByteArrayInputStream(xml));
    }

    static String text(String base64) {
        return new String(Base64.getDecoder().decode(base64), StandardCharsets.UTF_8);
    }

    static void fail(Exception e) {
        String message = e.getMessage() != null ? e.getMessage() : e.toString();
        System.out.println("KirCommonException: " + Base64.getEncoder().encodeToString(message.getBytes(StandardCharsets.UTF_8)));
    }
}
