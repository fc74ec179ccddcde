# Stand-in for the update server at https://updates.example/ (no such server is reachable here).
# Serves a folder of files over HTTPS; start it with start.sh, which also sets up the host name
# and the certificate. Usage: server.py <folder> <certfile> <keyfile> [port]
import functools, http.server, ssl, sys

folder, cert, key = sys.argv[1:4]
port = int(sys.argv[4]) if len(sys.argv) > 4 else 443
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
httpd = http.server.ThreadingHTTPServer(("127.0.0.1", port), handler)
ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
ctx.load_cert_chain(cert, key)
# The handshake is left to each request's thread, so a client that stalls in it holds up no other.
httpd.socket = ctx.wrap_socket(httpd.socket, server_side=True, do_handshake_on_connect=False)
print("serving", folder, "at https://updates.example:%d/" % port, flush=True)
httpd.serve_forever()
