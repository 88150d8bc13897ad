# Discover capabilities: list the first 20 available API capabilities and their discovery metadata.
# Edit offset and limit to explore another page.
import json
import aquatwin

offset = 0
limit = 20
print(json.dumps(aquatwin.capabilities(offset=offset, limit=limit), indent=2))
