// Stand-in for the SimplySign cloud signature service that SimplySignService, SimplySignXAdESService
// and SimplySignPAdESService call (README: stubs/simplysign). An HTTP server on localhost that
// issues API tokens for one client, user and password (OAuth password grant, form-encoded body), lists the user's
// cloud card certificate as a task result, signs XML (XAdES-BES enveloped, multipart request, as a
// task polled until 303) and PDF (PAdES, JSON-RPC "sign") with the card's key, and refuses a wrong
// password, token, card, PIN or certificate. The card's key and certificate (Jan Kowalski, PESEL
// 44051401359) are made at start; signing goes through TaskList of the KIR stand-in.
//   java -jar simplysign.jar <port> <clientId> <username> <password> <cardNo> <PIN>
package simplysign;

import com.sun.net.httpserver.HttpExchange;
import com.sun.net.httpserver.HttpServer;
import java.io.IOException;
import java.math.BigInteger;
import java.net.InetSocketAddress;
import java.net.URLDecoder;
import java.nio.charset.StandardCharsets;
import java.security.KeyPair;
import java.security.KeyPairGenerator;
import java.security.MessageDigest;
import java.security.cert.X509Certificate;
import java.util.Base64;
import java.util.Date;
import java.util.HashMap;
import java.util.HashSet;
import java.util.Map;
import java.util.Set;
import java.util.UUID;
import java.util.regex.Matcher;
import java.util.regex.Pattern;
import kir.common.dorlenor.Card;
import kir.common.dorlenor.TaskList;
import org.bouncycastle.asn1.x500.X500Name;
import org.bouncycastle.asn1.x509.Extension;
import org.bouncycastle.asn1.x509.KeyUsage;
import org.bouncycastle.cert.jcajce.JcaX509CertificateConverter;
import org.bouncycastle.cert.jcajce.JcaX509v3CertificateBuilder;
import org.bouncycastle.operator.jcajce.JcaContentSignerBuilder;

public class Server {
    private final String base, clientId, username, password, cardNo, pin;
    private final Card card;
    private final Set<String> tokens = new HashSet<>();
    /** Task id to its result: content type and body, or the error code and detail of a failed task. */
    private final Map<String, String[]> tasks = new HashMap<>();

    public static void main(String[] args) throws Exception {
        Server server = new Server(Integer.parseInt(args[0]), args[1], args[2], args[3], args[4], args[5]);
        HttpServer http = HttpServer.create(new InetSocketAddress("localhost", Integer.parseInt(args[0])), 0);
        http.createContext("/", server::answer);
        http.start();
        System.out.println("SimplySign stand-in listening on " + server.base + "/");
    }

    Server(int port, String clientId, String username, String password, String cardNo, String pin) throws Exception {
        base = "http://localhost:" + port;
        this.clientId = clientId;
        this.username = username;
        this.password = password;
        this.cardNo = cardNo;
        this.pin = pin;
        KeyPairGenerator generator = KeyPairGenerator.getInstance("RSA");
        generator.initialize(2048);
        KeyPair pair = generator.generateKeyPair();
        X500Name subject = new X500Name("C=PL,CN=Jan Kowalski,SURNAME=Kowalski,GIVENNAME=Jan,SERIALNUMBER=PESEL:44051401359");
        long now = System.currentTimeMillis();
        X509Certificate certificate = new JcaX509CertificateConverter().getCertificate(new JcaX509v3CertificateBuilder(subject,
                BigInteger.valueOf(now), new Date(now - 3600_000L), new Date(now + 365 * 86400_000L), subject, pair.getPublic())
                .addExtension(Extension.keyUsage, true, new KeyUsage(KeyUsage.nonRepudiation | KeyUsage.digitalSignature))
                .build(new JcaContentSignerBuilder("SHA256withRSA").build(pair.getPrivate())));
        card = new Card(pair.getPrivate(), certificate);
    }

    private void answer(HttpExchange exchange) throws IOException {
        try {
            String path = exchange.getRequestURI().getPath();
            byte[] body = exchange.getRequestBody().readAllBytes();
            if (path.equals("/idp/oauth2.0/accessToken")) {
                Map<String, String> query = new HashMap<>();
                for (String pair : new String(body, StandardCharsets.UTF_8).split("&")) {
                    String[] parts = pair.split("=", 2);
                    query.put(parts[0], URLDecoder.decode(parts.length > 1 ? parts[1] : "", StandardCharsets.UTF_8));
                }
                if (!"password".equals(query.get("grant_type")) || !clientId.equals(query.get("client_id"))
                        || !username.equals(query.get("username")) || !password.equals(query.get("password"))) {
                    send(exchange, 401, "application/json", "{\"error\":\"invalid_grant\"}");
                    return;
                }
                String token = UUID.randomUUID().toString();
                tokens.add(token);
                send(exchange, 200, "application/json", "{\"access_token\":\"" + token + "\",\"expires_in\":3600}");
                return;
            }
            String authorization = exchange.getRequestHeaders().getFirst("Authorization");
            String token = authorization != null && authorization.startsWith("Bearer ") ? authorization.substring(7) : "";
            if (!tokens.contains(token)) {
                send(exchange, 401, "application/json", "{\"error\":\"invalid_token\"}");
                return;
            }
            if (path.startsWith("/tasks/")) {
                String[] task = tasks.get(path.substring(7));
                if (task == null || task[0].contains(".")) {
                    send(exchange, 400, "application/json", task == null ? "{\"message\":\"task.not.found\"}"
                            : "{\"state\":\"failed\",\"message\":\"" + task[0] + "\",\"detail\":" + quote(task[1]) + "}");
                } else {
                    send(exchange, 303, "application/json", "{\"state\":\"done\",\"atom:link\":\"" + base + "/results" + path.substring(6) + "\"}");
                }
            } else if (path.startsWith("/results/") && tasks.containsKey(path.substring(9))) {
                String[] task = tasks.get(path.substring(9));
                send(exchange, 200, task[0], task[1]);
            } else if (path.equals("/card/v1/certificates/tasks")) {
                String boundary = UUID.randomUUID().toString();
                String pem = "-----BEGIN CERTIFICATE-----\n" + Base64.getMimeEncoder(64, "\n".getBytes()).encodeToString(card.certificate.getEncoded())
                        + "\n-----END CERTIFICATE-----";
                String fingerprint = String.format("%040x", new BigInteger(1, MessageDigest.getInstance("SHA-1").digest(card.certificate.getEncoded())));
                task(exchange, "multipart/form-data; boundary=" + boundary, "--" + boundary + "\r\nContent-Type: application/json\r\n\r\n"
                        + "[{\"cardNo\":\"" + cardNo + "\",\"fingerprint\":\"" + fingerprint + "\"}]\r\n--" + boundary
                        + "\r\nContent-Type: application/x-pem-file\r\n\r\n" + pem + "\r\n--" + boundary + "--\r\n");
            } else if (path.equals("/sfsx/1.0/signature")) {
                Map<String, byte[]> parts = parts(exchange.getRequestHeaders().getFirst("Content-Type"), body);
                String params = new String(parts.get("params"), StandardCharsets.UTF_8);
                String pinHex = field(params, "pin");
                String error = check(new String(parts.get("certificate"), StandardCharsets.US_ASCII), field(params, "card"),
                        pinHex == null ? null : new String(new BigInteger(pinHex, 16).toByteArray(), StandardCharsets.UTF_8));
                try {
                    task(exchange, error != null ? error : "text/xml", error != null ? "" : new String(TaskList.xades(card, parts.get("files")), StandardCharsets.UTF_8));
                } catch (Exception e) {
                    task(exchange, "document.invalid", String.valueOf(e.getMessage()));
                }
            } else if (path.equals("/sfs/1.0/services")) {
                String request = new String(body, StandardCharsets.UTF_8);
                String error = !token.equals(field(request, "token")) ? "token.invalid"
                        : check(field(request, "certificate"), field(request, "card"), field(request, "pin"));
                String result = error != null ? "\"error\":\"" + error + "\""
                        : "\"result\":\"" + Base64.getEncoder().encodeToString(TaskList.pades(card, Base64.getDecoder().decode(field(request, "file")))) + "\"";
                send(exchange, 200, "application/json", "{\"jsonrpc\":\"2.0\",\"id\":" + quote(field(request, "id")) + "," + result + "}");
            } else {
                send(exchange, 404, "application/json", "{\"error\":\"not found\"}");
            }
        } catch (Throwable e) {
            System.err.println(e);
            send(exchange, 500, "application/json", "{\"error\":" + quote(String.valueOf(e)) + "}");
        }
    }

    /** The service's error code for a wrong certificate, card or PIN, or null when all three are the card's. */
    private String check(String pem, String card, String pin) throws Exception {
        String encoded = Base64.getEncoder().encodeToString(this.card.certificate.getEncoded());
        if (pem == null || !pem.replaceAll("-----[A-Z ]+-----|\\s", "").equals(encoded)) {
            return "certificate.not.found";
        }
        if (!cardNo.equals(card)) {
            return "card.not.found";
        }
        return pin == null || pin.isEmpty() ? "empty.pin" : !this.pin.equals(pin) ? "incorrect.pin" : null;
    }

    /** Keeps a task's result (or error code) and answers with the pending task's link. */
    private void task(HttpExchange exchange, String contentTypeOrError, String content) throws IOException {
        String id = UUID.randomUUID().toString();
        tasks.put(id, new String[] { contentTypeOrError, content });
        send(exchange, 202, "application/json", "{\"state\":\"pending\",\"atom:link\":\"" + base + "/tasks/" + id + "\",\"ping-after\":10}");
    }

    /** The parts of a multipart/form-data body by their names. */
    private static Map<String, byte[]> parts(String contentType, byte[] body) {
        String boundary = contentType.replaceAll(".*boundary=\"?([^\";]+)\"?.*", "$1");
        Map<String, byte[]> parts = new HashMap<>();
        for (String part : new String(body, StandardCharsets.ISO_8859_1).split("--" + Pattern.quote(boundary))) {
            int start = part.indexOf("\r\n\r\n");
            Matcher name = Pattern.compile("name=\"?(\\w+)").matcher(part);
            if (start >= 0 && name.find()) {
                parts.put(name.group(1), part.substring(start + 4, part.length() - 2).getBytes(StandardCharsets.ISO_8859_1));
            }
        }
        return parts;
    }

    /** The string value of the first JSON member with this name, unescaped, or null. */
    private static String field(String json, String name) {
        Matcher match = Pattern.compile("\"" + name + "\"\\s*:\\s*\"((?:[^\"\\\\]++|\\\\.)*+)\"").matcher(json);
        if (!match.find()) {
            return null;
        }
        StringBuilder value = new StringBuilder();
        String text = match.group(1);
        for (int i = 0; i < text.length(); i++) {
            char c = text.charAt(i);
            if (c != '\\') {
                value.append(c);
                continue;
            }
            c = text.charAt(++i);
            if (c == 'u') {
                value.append((char) Integer.parseInt(text.substring(i + 1, i + 5), 16));
                i += 4;
            } else {
                value.append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c);
            }
        }
        return value.toString();
    }

    private static String quote(String text) {
        return text == null ? "null" : "\"" + text.replace("\\", "\\\\").replace("\"", "\\\"").replace("\r", "\\r").replace("\n", "\\n") + "\"";
    }

    private static void send(HttpExchange exchange, int status, String contentType, String content) throws IOException {
        byte[] bytes = content.getBytes(StandardCharsets.UTF_8);
        exchange.getResponseHeaders().set("Content-Type", contentType);
        exchange.sendResponseHeaders(status, bytes.length);
        exchange.getResponseBody().write(bytes);
        exchange.close();
    }
}
