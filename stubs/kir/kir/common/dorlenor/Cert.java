// Stand-in for kir.common.dorlenor.Cert (see TaskList.java):
// `Cert <settings> <in> <out>` (paths in Base64) writes the Base64 DER of each certificate on the
// card to the out file, one a line.
package kir.common.dorlenor;

import java.io.File;
import java.nio.charset.StandardCharsets;
import java.nio.file.Files;
import java.security.KeyStore;
import java.util.Base64;
import java.util.Collections;

public class Cert {
    public static void main(String[] args) {
        try {
            Card card = new Card(Card.text(args[0]));
            if (!card.file.exists()) {
                throw new Exception("Nie znaleziono karty.");
            }
            KeyStore store = card.open(null);
            StringBuilder list = new StringBuilder();
            for (String alias : Collections.list(store.aliases())) {
                if (store.getCertificate(alias) != null) {
                    list.append(Base64.getEncoder().encodeToString(store.getCertificate(alias).getEncoded())).append('\n');
                }
            }
            Files.write(new File(Card.text(args[2])).toPath(), list.toString().getBytes(StandardCharsets.UTF_8));
        } catch (Exception e) {
            Card.fail(e);
        }
    }
}
